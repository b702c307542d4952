using System;

namespace TestStepLib.Objects
{
	/// <summary>
	/// A set-up control that gives a line of the report header.
	/// </summary>
	public interface IProvideReportHeaderItem
	{
		/// <summary>The header item, or null when there is nothing to report.</summary>
		ReportHeader.ReportHeaderItem GetHeaderItem();
	}
}
