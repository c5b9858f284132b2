/*
 * Shows a section's criteria items and hides itself when there are none. Whenever BindingContext
 * changes, it is cast to SectionDto and stored as ViewModel. Each non-null ViewModel then binds
 * criteriaLayout to its Items and drives visibility from that collection's count.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using PrinoTec.Shared.Models.OnlineStore;
using DynamicData;
using ReactiveUI;
using Xamarin.Forms.Xaml;

namespace StoreApp.Forms.Views.CollectionItems
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class ProductCriteriaView : Core.FE.XAM.Prism.Pages.Reactive.ReactiveContentView<SectionDto> 
    {
        public ProductCriteriaView() : base()
        {
            InitializeComponent();
            this.InitializeBindings();
        }

        private void InitializeBindings()
        {
            //Data Source Binding
            this.WhenAnyValue(x => x.BindingContext).Do(bindingContext =>
            {
                // A context that is not a SectionDto yields null, which the items step skips.
                this.ViewModel = this.BindingContext as SectionDto;
            }).Subscribe();

            //Items Binding
            this.WhenAnyValue(x => x.ViewModel).Do(viewModel =>
            {
                if (viewModel is null)
                {
                    return;
                }

                this.criteriaLayout.AssignBindingSourceCollectionView(viewModel, nameof(viewModel.Items));
                this.SetVisibility();
            }).Subscribe();
        }

        private void SetVisibility()
        {
            //According to DataContext (ViewModel), set the visibility of criteriaView                        
            base.IsVisible = (this.ViewModel is not null && ViewModel.Items.Count > 0);

            if (ViewModel is not null)
            {               
                var items = this.ViewModel.Items;
                // Each change maps to the current count, so removing the last item hides the view
                // and adding one shows it again.
                items.ToObservableChangeSet().Select(_ => items.Count).Subscribe(number =>
                {
                    base.IsVisible = number != 0;
                });
            }
        }
    }
}
