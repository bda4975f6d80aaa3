/*
 * Declares an indicator parameter value that extends the constant parameter type and holds a
 * native parameter value pointer, initially null.
 */
namespace zalsatix.indicore
{
// ==================================================================================
//                 Indicator Parameter Value
// ==================================================================================

    public class IndicatorParameterValue: IndicatorParameterConstant
    {
        private unsafe LowLevel.IIndicatorParameterValue* mValue = null;
    }
}
