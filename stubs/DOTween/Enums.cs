// Stand-in for DOTween's enums: Ease, LoopType, RotateMode, PathType and PathMode.
namespace DG.Tweening
{
    /// <summary>
    /// Lacks DOTween's Flash, InFlash, OutFlash and InOutFlash eases.
    /// </summary>
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    /// <summary>
    /// Lacks DOTween's WorldAxisAdd and LocalAxisAdd modes.
    /// </summary>
    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    public enum PathType
    {
        Linear,
        CatmullRom
    }

    public enum PathMode
    {
        Full3D,
        Sidescroller2D
    }

    internal enum AxisConstraint
    {
        None,
        X,
        Y,
        Z
    }
}
