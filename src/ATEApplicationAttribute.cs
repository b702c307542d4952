using System;

namespace TestStepLib
{
	/// <summary>
	/// Declares an object to be an ATE Application.  The object must have
	/// this attribute, and must also be derived from class "Application".  As part of this
	/// declaration, you must then implement the accessor Property "CustomAppControl" which 
	/// returns a reference to the user interface component of your object.
	/// </summary>
	public class ATEApplicationAttribute : Attribute
	{
		/// <summary>
		/// Takes no arguments: the attribute carries no data and only marks the class.
		/// </summary>
		public ATEApplicationAttribute() 
		{ 
		}
	}


}
