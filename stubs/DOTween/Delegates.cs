// Stand-in for DOTween's delegates: TweenCallback, and the getter and setter of DOTween.To (DG.Tweening.Core).
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
