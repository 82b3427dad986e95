// Stand-in for UICoreFramework.Base.ViewModelBase (the maker's UI library, not served by any registry): the
// base of view models that only notify property changes (NotifyOfPropertyChange(() => X), PropertyChanged).
using Caliburn.Micro;

namespace UICoreFramework.Base
{
    public class ViewModelBase : PropertyChangedBase
    {
    }
}
