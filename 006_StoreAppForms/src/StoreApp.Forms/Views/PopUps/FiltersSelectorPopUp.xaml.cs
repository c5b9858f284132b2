/*
 * Code-behind for a filter popup that forwards each checkbox toggle's bound filter to the view
 * model's command, sending failures to an injected exception handler.
 */
#region NameSpaces

using System;
using PrinoTec.Shared.Models;
using Core.FE.XAM.Prism.Services.Abstractions.Interfaces;
using Core.Utilities.Abstractions.Interfaces;
using StoreApp.Forms.ViewModels.PopUps;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion


namespace StoreApp.Forms.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class FiltersSelectorPopUp : FiltersSelectorPopUpBase
    {
        #region Constructors

        private readonly IExceptionHandler _exceptionHandler;

        public FiltersSelectorPopUp(IPopUpService popUpService, IPopupNavigation popupNavigation, IExceptionHandler exceptionHandler) 
            : base(popUpService, popupNavigation)
        {
            // Checked before InitializeComponent, so a missing handler fails at construction
            // rather than on the first toggle.
            _exceptionHandler = exceptionHandler ?? throw new ArgumentNullException(nameof(exceptionHandler));
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void OnFilterCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Other senders, or checkboxes bound to anything but a FilterDto, are ignored; the new
            // checked value in e is not passed on.
            if (sender is CheckBox checkBox && checkBox.BindingContext is FilterDto itemTypeCache)
            {
                // The command's result is discarded, and only its errors are used, going to the
                // exception handler.
                ViewModel.SelectedFilterChangedCommand.Execute(itemTypeCache)
                         .Subscribe(_ => { }, _exceptionHandler.Handle);
            }
        }

        #endregion
    }
}
