/*
 * An item view whose button sends a "RemoveCard" message carrying the bound credential's Id to any
 * subscriber.
 */
using System;
using BLEExample.Models;
using Xamarin.Forms;

namespace BLEExample.Views.Templates
{
    public partial class CredentialItemTemplate : ContentView
    {
        public CredentialItemTemplate()
        {
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var cr = BindingContext as CredentialModel;
            // The BindingContext must be a CredentialModel; otherwise cr is null and reading Id
            // throws.
            MessagingCenter.Send<CredentialItemTemplate, long>(this, "RemoveCard", cr.Id);
        }
    }
}
