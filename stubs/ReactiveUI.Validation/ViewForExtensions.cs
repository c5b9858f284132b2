// Stand-in for the ReactiveUI.Validation package: the view side, BindValidation.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reflection;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Collections;
using ReactiveUI.Validation.Components;
using ReactiveUI.Validation.Components.Abstractions;
using ReactiveUI.Validation.Formatters.Abstractions;
using ReactiveUI.Validation.States;

namespace ReactiveUI.Validation.Extensions
{
    public static class ViewForExtensions
    {
        /// <summary>
        /// Writes the messages of the rules on <paramref name="viewModelProperty"/> into <paramref name="viewProperty"/>
        /// (empty while they hold), following the view's ViewModel as it changes.
        /// </summary>
        public static IDisposable BindValidation<TView, TViewModel, TViewModelProperty, TViewProperty>(
            this TView view,
            TViewModel viewModel,
            Expression<Func<TViewModel, TViewModelProperty>> viewModelProperty,
            Expression<Func<TView, TViewProperty>> viewProperty,
            IValidationTextFormatter<string> formatter = null)
            where TView : IViewFor<TViewModel>
            where TViewModel : class, IReactiveObject, IValidatableViewModel
        {
            var propertyName = PropertyNames.Of(viewModelProperty);
            var member = (MemberExpression)viewProperty.Body;
            var target = Expression.Lambda(member.Expression, viewProperty.Parameters).Compile();
            var property = (PropertyInfo)member.Member;
            return view.WhenAnyValue(v => v.ViewModel)
                .Select(vm => vm == null
                    ? Observable.Return(Enumerable.Empty<string>())
                    : vm.ValidationContext.ValidationStatusChange.Select(_ => vm.ValidationContext.Validations
                        .OfType<IPropertyValidationComponent>()
                        .Where(validation => validation.ContainsPropertyName(propertyName) && !validation.IsValid)
                        .SelectMany(validation => validation.Text)))
                .Switch()
                .Select(texts => formatter?.Format(ValidationText.Create(texts)) ?? string.Join(", ", texts))
                .DistinctUntilChanged()
                .Subscribe(text => property.SetValue(target.DynamicInvoke(view), text));
        }
    }
}
