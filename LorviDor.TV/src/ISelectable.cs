/*
 * Selectable item contract: settable IsSelected flag and a command for selecting.
 */
using System.Windows.Input;

namespace LorviDor.TV
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
        ICommand SelectCommand { get; set; }
    }
}
