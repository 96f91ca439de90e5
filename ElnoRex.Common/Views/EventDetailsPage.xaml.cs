/*
 * Shows an event from the view model given to the base page, and opens its website in the device's
 * handler when the button is clicked.
 */
using System;
using Xamarin.Forms;
using ElnoRex.Common.ViewModels;
using Rallania.Forms.Views;
using Rallania.Forms;

namespace ElnoRex.Common.Views
{
    public partial class EventDetailsPage : LoadablePage<EventViewModel>
    {
        public EventDetailsPage (EventViewModel eventViewModel) : base(eventViewModel)
		{
			InitializeComponent ();
        }

        public void OnVisitWebsiteClicked(object sender, EventArgs args)
        {
            // The Uri constructor throws if Website is null or not a well-formed absolute URI.
            Device.OpenUri(new Uri(ViewModel.Website));
        }
    }
}
