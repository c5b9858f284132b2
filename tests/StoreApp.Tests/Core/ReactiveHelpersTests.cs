/*
 * Checks two reactive validation helpers: one combines field validation states into whether a
 * command may run, the other keeps a view model's validation rule in step with a stream of states.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Core.FE.Utilities;
using ReactiveUI;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.States;
using Xunit;

namespace StoreApp.Tests.Core
{
    // Forms enable their submit command from the field states and show a field's rule only while it has a state.
    public class ReactiveHelpersTests
    {
        /// <summary>
        /// A minimal view model with its own validation context, which the linked rule is added to
        /// and removed from.
        /// </summary>
        private sealed class FormViewModel : ReactiveObject, IValidatableViewModel
        {
            public string? Email { get; set; }

            public ValidationContext ValidationContext { get; } = new();
        }

        [Theory]
        [InlineData(null, null, true)]
        [InlineData(true, null, true)]
        [InlineData(true, false, false)]
        public void Command_is_enabled_when_every_state_is_null_or_valid(bool? first, bool? second, bool expected)
        {
            // A null state stands for a field with no state yet; Observable.Return emits at once,
            // so FirstAsync().Wait() reads the combined result synchronously.
            static IObservable<IValidationState> State(bool? valid) =>
                Observable.Return(valid is null ? null! : new ValidationState(valid.Value, valid.Value ? "" : "wrong"));

            Assert.Equal(expected, new[] { State(first), State(second) }.IsAllValidationStatesNullOrValid().FirstAsync().Wait());
        }

        [Fact]
        public void A_linked_rule_follows_the_state_and_goes_when_it_is_null()
        {
            var viewModel = new FormViewModel();
            var states = new Subject<IValidationState>();
            using var link = viewModel.LinkValidationStateAndValidationRule(vm => vm.Email, states);

            states.OnNext(ValidationState.Valid);
            states.OnNext(new ValidationState(false, "Enter a valid e-mail"));
            Assert.False(viewModel.ValidationContext.IsValid);
            // After a valid then an invalid state, the context holds just the latest message.
            Assert.Equal("Enter a valid e-mail", viewModel.ValidationContext.Text.Single());

            states.OnNext(null!);
            // A null state removes the rule, and a context without rules is valid.
            Assert.Empty(viewModel.ValidationContext.Validations);
            Assert.True(viewModel.ValidationContext.IsValid);
        }
    }
}
