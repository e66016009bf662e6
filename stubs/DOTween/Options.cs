// Stand-in for DOTween's plugin options (DG.Tweening.Plugins.Options): the third type argument of TweenerCore.
namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }

    public struct NoOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct VectorOptions
    {
        internal AxisConstraint axisConstraint;
    }

    public struct QuaternionOptions
    {
    }

    public struct PathOptions
    {
    }
}
