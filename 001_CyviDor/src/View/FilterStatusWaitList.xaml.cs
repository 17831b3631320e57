/*
 * Shows a modal filter page whose checkboxes start from the given StatusWaitList. Confirming sends
 * a new StatusWaitList back through the TaskCompletionSource, then closes the modal. Closing
 * without confirming leaves the caller's awaited task incomplete.
 */
using albeVik.Model;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace cyviDor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilterStatusWaitList : ContentPage
    {
        private TaskCompletionSource<StatusWaitList> tcsStatusWaitList;
        public StatusWaitList statusWaitList;
        public FilterStatusWaitList(StatusWaitList statusWaitList, TaskCompletionSource<StatusWaitList> tcsStatusWaitList)
        {
            InitializeComponent();
            this.statusWaitList = statusWaitList;
            this.tcsStatusWaitList = tcsStatusWaitList;

            // The reserved box is checked on open, whatever the input holds.
            CBReserved.IsChecked = true;
            if (statusWaitList.canceled)
                CBCanceled.IsChecked = true;

        }

        private void Status_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Any checkbox change re-checks the reserved box, so it stays checked.
            CBReserved.IsChecked = true;
            if (CBCanceled.IsChecked)
                CBCanceled.IsChecked = true;
        }

        private async void Button_ClickedCloseFilter(object sender, EventArgs e)
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private async void Button_ClickedAddFilter(object sender, EventArgs e)
        {
            // Only the canceled box feeds the result; the other two arguments are always false.
            StatusWaitList statusWL = new StatusWaitList(CBCanceled.IsChecked, false, false);
            tcsStatusWaitList?.SetResult(statusWL);
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
