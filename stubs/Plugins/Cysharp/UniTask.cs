// Stand-in for the UniTask plugin (Cysharp.Threading.Tasks): the scripts import the namespace and use nothing from it.
namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
    }
}
