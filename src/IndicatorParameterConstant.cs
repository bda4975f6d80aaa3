/*
 * An empty public class in the indicore namespace, with no members.
 */
namespace zalsatix.indicore
{
    public class IndicatorParameterConstant
    {
    }
}
