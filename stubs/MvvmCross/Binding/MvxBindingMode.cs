// Stand-in for MvvmCross's binding modes.
namespace MvvmCross.Binding
{
    /// <summary>
    /// Which way values move: Default takes the target's own default mode.
    /// </summary>
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay
    }
}
