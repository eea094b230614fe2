/*
 * A base view model that keeps the Page passed at construction for subclasses.
 */
using Xamarin.Forms;

namespace BLEExample.ViewModels
{
    public class ViewModelBase : BaseViewModel
    {
        protected Page page;
        public ViewModelBase(Page page) {
            this.page = page;
        }
    }
}
