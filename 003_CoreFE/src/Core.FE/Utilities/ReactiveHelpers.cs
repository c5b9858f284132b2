/*
 * Static helpers for ReactiveUI view models. They combine several can-execute flags into one, and
 * they build exception handlers that pass the error to an observer or callback and then yield a
 * substitute value or an endless empty stream. Command factories wrap Task-returning delegates as
 * ReactiveCommands whose ThrownExceptions feed a shared exception observer.
 * LinkValidationStateAndValidationRule follows a stream of validation states, adding a property
 * rule when a non-null state arrives and none exists and clearing the rules when null arrives.
 * IsAllValidationStatesNullOrValid folds several state streams into one flag that counts null as
 * valid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Components.Abstractions;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.States;
using Unit = System.Reactive.Unit;

namespace Core.FE.Utilities;

public static class ReactiveHelpers
{
    /// <summary>
    /// True only when every flag in the tuple is true, so (true, false) gives false; the overloads
    /// below do the same for three and four flags.
    /// </summary>
    public static bool CanExecuteCombiner((bool Excute1, bool Excute2) canStatuses)
    {
        var (canStatus1, canStatus2) = canStatuses;
        return canStatus1 && canStatus2;
    }

    public static bool CanExecuteCombiner((bool Excute1, bool Excute2, bool Excute3) canStatuses)
    {
        var (canStatus1, canStatus2, canStatus3) = canStatuses;
        return canStatus1 && canStatus2 && canStatus3;
    }

    public static bool CanExecuteCombiner((bool Excute1, bool Excute2, bool Excute3, bool Excute4) canStatuses)
    {
        var (canStatus1, canStatus2, canStatus3, canStatus4) = canStatuses;
        return canStatus1 && canStatus2 && canStatus3 && canStatus4;
    }

    /// <summary>
    /// Reports the error, then emits one Unit and completes, so a Catch using this carries on with
    /// a single value.
    /// </summary>
    public static IObservable<Unit> ExceptionHandler(Exception ex, IObserver<Exception> exceptions)
    {
        exceptions.OnNext(ex);
        return Observable.Return<Unit>(Unit.Default);
    }

    /// <summary>
    /// Emits default(T) after reporting: null for reference types, zero-initialized for value
    /// types.
    /// </summary>
    public static IObservable<T> ExceptionHandler<T>(Exception ex, IObserver<Exception> exceptions)
    {
        exceptions.OnNext(ex);
        return Observable.Return(default(T));
    }

    /// <summary>
    /// Returns a handler for Catch that reports the error and then switches to Never, so the caught
    /// sequence neither emits nor completes afterwards.
    /// </summary>
    public static Func<Exception, IObservable<T>> ExceptionHandler<T>(IObserver<Exception> exceptions)
    {
        return ex =>
        {
            exceptions.OnNext(ex);
            return Observable.Never<T>();
        };
    }

    /// <summary>
    /// Each execution calls task() afresh and turns the Task into an observable on
    /// executionScheduler, or on the main thread scheduler when it is null. canExecute is observed
    /// on outputScheduler, or on the main thread scheduler, and outputScheduler is handed to the
    /// command as given.
    /// </summary>
    public static ReactiveCommand<Unit, Unit> CreateCommandFromTask(Func<Task> task, IObservable<bool> canExecute,
        IObserver<Exception> exceptions, IScheduler executionScheduler = null, IScheduler outputScheduler = null)
    {
        var command = ReactiveCommand.CreateFromObservable(
            () => task().ToObservable(executionScheduler ?? RxApp.MainThreadScheduler),
            canExecute.ObserveOn(outputScheduler ?? RxApp.MainThreadScheduler),
            outputScheduler
        );

        // Routing ThrownExceptions into the shared observer means a failed task is reported there,
        // rather than going to ReactiveUI's default unhandled-exception path.
        command.ThrownExceptions.Subscribe(exceptions);

        return command;
    }

    /// <summary>
    /// Same as the parameterless form, but the command parameter is passed through to task.
    /// </summary>
    public static ReactiveCommand<TParameter, Unit> CreateCommandFromTask<TParameter>(
        Func<TParameter, Task> task, IObservable<bool> canExecute, IObserver<Exception> exceptions,
        IScheduler executionScheduler = null, IScheduler outputScheduler = null)
    {
        var command = ReactiveCommand.CreateFromObservable(
            (TParameter parameter) => task(parameter).ToObservable(executionScheduler ?? RxApp.MainThreadScheduler),
            canExecute.ObserveOn(outputScheduler ?? RxApp.MainThreadScheduler),
            outputScheduler
        );

        command.ThrownExceptions.Subscribe(exceptions);

        return command;
    }

    /// <summary>
    /// Like CreateCommandFromTask, but the Task's result becomes the command's output value.
    /// </summary>
    public static ReactiveCommand<Unit, TResult> CreateResultCommandFromTask<TResult>(
        Func<Task<TResult>> taskCreateFunc, IObservable<bool> canExecute, IObserver<Exception> exceptions,
        IScheduler executionScheduler = null, IScheduler outputScheduler = null)
    {
        var command = ReactiveCommand.CreateFromObservable(
            (Unit _) => taskCreateFunc().ToObservable(executionScheduler ?? RxApp.MainThreadScheduler),
            canExecute.ObserveOn(outputScheduler ?? RxApp.MainThreadScheduler),
            outputScheduler
        );

        command.ThrownExceptions.Subscribe(exceptions);

        return command;
    }

    /// <summary>
    /// Parameter and result form: each execution calls taskCreateFunc with the command parameter
    /// and emits its result.
    /// </summary>
    public static ReactiveCommand<TParam, TResult> CreateResultCommandFromTask<TParam, TResult>(
        Func<TParam, Task<TResult>> taskCreateFunc, IObservable<bool> canExecute, IObserver<Exception> exceptions,
        IScheduler executionScheduler = null, IScheduler outputScheduler = null)
    {
        var command = ReactiveCommand.CreateFromObservable(
            (TParam parameter) => taskCreateFunc(parameter).ToObservable(executionScheduler ?? RxApp.MainThreadScheduler),
            canExecute.ObserveOn(outputScheduler ?? RxApp.MainThreadScheduler),
            outputScheduler
        );

        command.ThrownExceptions.Subscribe(exceptions);

        return command;
    }
    
    /// <summary>
    /// Catch handler for reference types: calls handle, then emits defaultValue (null unless given)
    /// once and completes.
    /// </summary>
    public static Func<Exception, IObservable<T>> ExceptionNullHandler<T>(Action<Exception> handle, T defaultValue = default) where T : class
    {
        return e =>
        {
            handle(e);
            return Observable.Return(defaultValue);
        };
    }

    /// <summary>
    /// Same as the callback form, but the error is pushed into the subject instead.
    /// </summary>
    public static Func<Exception, IObservable<T>> ExceptionNullHandler<T>(Subject<Exception> handle,
        T defaultValue = default) where T : class
    {
        return e =>
        {
            handle.OnNext(e);
            return Observable.Return(defaultValue);
        };
    }

    /// <summary>
    /// Value-type variant; without an argument the substitute is the zero-initialized struct.
    /// </summary>
    public static Func<Exception, IObservable<T>> ExceptionNullHandlerForStruct<T>(Action<Exception> handle, T defaultValue = default) where T : struct
    {
        return e =>
        {
            handle(e);
            return Observable.Return(defaultValue);
        };
    }

    public static Func<Exception, IObservable<T>> ExceptionNullHandlerForStruct<T>(Subject<Exception> handle, T defaultValue = default) where T : struct
    {
        return e =>
        {
            handle.OnNext(e);
            return Observable.Return(defaultValue);
        };
    }

    /// <summary>
    /// Nullable variant; the substitute defaults to null rather than a zero value.
    /// </summary>
    public static Func<Exception, IObservable<T?>> ExceptionNullHandlerForNullable<T>(Action<Exception> handle, T? defaultValue = null) where T : struct
    {
        return e =>
        {
            handle(e);
            return Observable.Return(defaultValue);
        };
    }
    
    /// <summary>
    /// Returns the subscription that keeps the link alive; rules added through ValidationRule are
    /// held by the view model's validation context.
    /// </summary>
    public static IDisposable LinkValidationStateAndValidationRule<TVm, T>(this TVm viewModel,
        System.Linq.Expressions.Expression<Func<TVm, T>> propExpr, IObservable<IValidationState> validationStateObs)
        where TVm : IReactiveObject, IValidatableViewModel
    {
        // one subscription for the link and its rule: a second one would start the states over (the rule lost the current message)
        var validationStates = validationStateObs.Publish().RefCount();
        // StartWith(null) plus Buffer(2, 1) yields [previous, current] pairs, and the prepended
        // [Valid, null] pair clears any rule first. With states s1, null, s2 the pairs are
        // [Valid,null] clear, [null,s1] add rule, [s1,null] clear, [null,s2] add again.
        return validationStates.StartWith((IValidationState)null).Buffer(2, 1)
            .StartWith(new IList<IValidationState>[] { new List<IValidationState> { ValidationState.Valid, null } })
            .Subscribe(validationStateChanged =>
            {
                // Skips an empty buffer, which has no current state to index.
                if (validationStateChanged.Count == 0)
                    return;

                if (validationStateChanged[^1] != null) // 이전의 ValidationState는 무시한다. (e.x Invalid -> Valid)
                {
                    // Adding only when no component covers the property stops repeated non-null
                    // states from stacking duplicate rules; the existing rule already follows
                    // later states.
                    if (!viewModel.GetValidationComponents(propExpr).Any())
                    {
                        // The rule replays the current state first and then follows the shared
                        // stream with nulls filtered out, since the rule is never given a null
                        // state.
                        viewModel.ValidationRule(propExpr, validationStates.Where(x => x != null)
                            .StartWith(validationStateChanged[^1]));
                    }
                }
                else
                {
                    // A null state means the property should not be validated, so all its rules
                    // are removed until the next non-null state.
                    viewModel.ClearValidationRules(propExpr);
                }
            });
    }

    /// <summary>
    /// CombineLatest emits only after every source has produced a value. With states null, Valid
    /// and Invalid the result is false, and with null and Valid it is true.
    /// </summary>
    public static IObservable<bool> IsAllValidationStatesNullOrValid(
        this IEnumerable<IObservable<IValidationState>> validationStatesObs) =>
        validationStatesObs.CombineLatest()
            .Select(changed => changed.All(validationObj => validationObj?.IsValid ?? true));

    public static IObservable<bool> IsAllValidationStatesNullOrValid(
        params IObservable<IValidationState>[] validationStatesObs) =>
        validationStatesObs.AsEnumerable().IsAllValidationStatesNullOrValid();

    /// <summary>
    /// Picks the property-level components in the validation context that refer to the property in
    /// propExpr; the link above uses this to decide whether a rule exists.
    /// </summary>
    private static IEnumerable<IPropertyValidationComponent> GetValidationComponents<TVm, T>(
        this TVm viewModel, System.Linq.Expressions.Expression<Func<TVm, T>> propExpr)
        where TVm : IReactiveObject, IValidatableViewModel
    {
        var t = viewModel.ValidationContext.Validations;
        return t.OfType<IPropertyValidationComponent>()
            .Where(x => x.ContainsProperty(propExpr));
    }
}
