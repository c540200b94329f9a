// Stand-in for the Ookii.Dialogs plugin: the scripts import the namespace and use nothing from it.
namespace Ookii.Dialogs
{
    public class VistaOpenFileDialog
    {
    }
}
