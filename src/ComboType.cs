/*
 * Declares a two-value enum, ComboType, with members Alpha and Numeric.
 */
namespace TestStepLib
{
    public enum ComboType { Alpha, Numeric };
}
