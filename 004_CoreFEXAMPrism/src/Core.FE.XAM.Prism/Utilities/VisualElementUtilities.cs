namespace Core.FE.XAM.Prism.Utilities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq.Expressions;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Windows.Input;
    using ReactiveUI;
    using Xamarin.Forms;

    /// <summary>Common utilities for <see cref="VisualElement" />.</summary>
    public static class VisualElementUtilities
    {
        /// <summary>Toggles the visibility of the visual element.</summary>
        /// <param name="visualElement">The visualElement to Toggle.</param>
        /// <param name="isEnabled">Is the element enabled?</param>
        /// <param name="deactivatedOpacity">The opacity to set to the element when this is disabled in %.</param>
        /// <exception cref="System.ArgumentNullException">visualElement</exception>
        public static void ToggleVisibility([DisallowNull] this VisualElement visualElement,
                                            bool isEnabled,
                                            double deactivatedOpacity)
        {
            if (visualElement is null)
            {
                throw new ArgumentNullException(nameof(visualElement));
            }

            // Only Opacity changes. A disabled element stays visible and still takes input.
            if (isEnabled)
            {
                visualElement.Opacity = 1;
                return;
            }

            // The value is assigned unchanged, so it follows Opacity's own range.
            visualElement.Opacity = deactivatedOpacity;
        }

        /// <summary>Finds if the element has any application parents.</summary>
        /// <param name="element">The element to check.</param>
        /// <returns>The application or null.</returns>
        [return: MaybeNull]
        public static Application FindApplicationParent([AllowNull] this Element element)
        {
            if (element is null)
            {
                return null;
            }

            Element? parentElement = element;

            // The check starts with the element itself, so an Application passed in returns
            // itself. The loop ends at the first null Parent.
            do
            {
                if (parentElement is Application application)
                {
                    return application;
                }

                parentElement = parentElement.Parent;
            }
            while (parentElement != null);

            return null;
        }

        /// <summary>Binds the element to a command visibility and <see cref="bool" />.<see langword="true" /> when executable, <see langword="false" /> otherwise.</summary>
        /// <typeparam name="T">The type of element that will reacto to the command.</typeparam>
        /// <param name="visualElement">The element that will react to the icommand.</param>
        /// <param name="commandExp">The command expresion as the source, first parameter.</param>
        /// <param name="inactiveOpacity">The opacity to be used in case the command cannot be executed.</param>
        /// <param name="disposeWith">The disposeable to dispose with.</param>
        public static
            void BindCommandToVisibility<T>([DisallowNull] T visualElement,
                                            [DisallowNull] Expression<Func<T, ICommand>> commandExp,
                                            double inactiveOpacity,
                                            [DisallowNull] CompositeDisposable disposeWith)
            where T : VisualElement
        {
            // A null command or one that is not an IReactiveCommand counts as always executable,
            // so the element stays at full opacity. Switch drops the previous command's CanExecute
            // stream whenever the property yields a new command. ObserveOn moves updates to the
            // main thread because CanExecute may emit elsewhere. The subscription lives until
            // disposeWith is disposed.
            visualElement.WhenAnyValue(commandExp)
                         .Select(command => ((command as IReactiveCommand)?.CanExecute ?? Observable.Return(true)))
                         .Switch()
                         .ObserveOn(RxApp.MainThreadScheduler)
                         .Subscribe(canExecute => visualElement.ToggleVisibility(canExecute, inactiveOpacity))
                         .DisposeWith(disposeWith);
        }
    }
}
