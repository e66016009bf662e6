// Stand-in for Unity's UnityEngine.Device.Application (the device-simulator-aware Application). src names it
// only through a using alias and calls none of its members, so it holds none; the core's UnityEngine.Application
// is the one that answers.
namespace UnityEngine.Device
{
    public static class Application
    {
    }
}
