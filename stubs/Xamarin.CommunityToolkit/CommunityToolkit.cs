// Stands in for Xamarin.CommunityToolkit, which no registry serves here: the AsyncCommand family with
// the toolkit's semantics (fire-and-forget Execute, parameter type check, optional onException),
// EventToCommandBehavior, and Expander as a plain ContentView.
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Exceptions;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>
    /// Empty in this stub, while the toolkit's IAsyncCommand also declares ExecuteAsync and
    /// RaiseCanExecuteChanged, so calls to those members have nothing to bind to here.
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
    }

    public interface IAsyncCommand<in T> : ICommand
    {
    }

    public interface IAsyncValueCommand<in T> : ICommand
    {
    }

    public abstract class BaseAsyncCommand<T> : ICommand
    {
        readonly Func<T, Task> execute;
        readonly Func<object, bool> canExecute;
        readonly Action<Exception> onException;
        readonly bool continueOnCapturedContext, allowsMultipleExecutions;
        int executionCount;

        protected BaseAsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute, Action<Exception> onException, bool continueOnCapturedContext, bool allowsMultipleExecutions)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
            this.onException = onException;
            this.continueOnCapturedContext = continueOnCapturedContext;
            this.allowsMultipleExecutions = allowsMultipleExecutions;
        }

        /// <summary>
        /// The toolkit's async commands offer a public RaiseCanExecuteChanged; this stub has none,
        /// so only Count raises the event, and only when multiple executions are not allowed.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => (allowsMultipleExecutions || executionCount == 0) && (canExecute?.Invoke(parameter) ?? true);

        /// <summary>Starts the command without waiting; a parameter that is not a T throws InvalidCommandParameterException.</summary>
        public void Execute(object parameter)
        {
            if (!(parameter is T) && !(parameter == null && default(T) == null))
                throw new InvalidCommandParameterException(typeof(T), parameter?.GetType());
            FireAndForget(Run((T)parameter));
        }

        async Task Run(T parameter)
        {
            Count(1);
            try
            {
                await execute(parameter).ConfigureAwait(continueOnCapturedContext);
            }
            finally
            {
                Count(-1);
            }
        }

        void Count(int change)
        {
            Interlocked.Add(ref executionCount, change);
            if (!allowsMultipleExecutions) CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        // With no onException the exception leaves this async void method, as in the toolkit.
        async void FireAndForget(Task task)
        {
            try
            {
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex) when (onException != null)
            {
                onException(ex);
            }
        }
    }

    public class AsyncCommand : BaseAsyncCommand<object>, IAsyncCommand
    {
        public AsyncCommand(Func<Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null, bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : base(execute == null ? null : new Func<object, Task>(_ => execute()), canExecute, onException, continueOnCapturedContext, allowsMultipleExecutions) { }

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute, Action<Exception> onException = null, bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : this(execute, canExecute == null ? null : new Func<object, bool>(_ => canExecute()), onException, continueOnCapturedContext, allowsMultipleExecutions) { }
    }

    public class AsyncCommand<T> : BaseAsyncCommand<T>, IAsyncCommand<T>
    {
        public AsyncCommand(Func<T, Task> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null, bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : base(execute, canExecute, onException, continueOnCapturedContext, allowsMultipleExecutions) { }
    }

    public class AsyncValueCommand<T> : BaseAsyncCommand<T>, IAsyncValueCommand<T>
    {
        public AsyncValueCommand(Func<T, ValueTask> execute, Func<object, bool> canExecute = null, Action<Exception> onException = null, bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : base(execute == null ? null : new Func<T, Task>(p => execute(p).AsTask()), canExecute, onException, continueOnCapturedContext, allowsMultipleExecutions) { }
    }
}

namespace Xamarin.CommunityToolkit.Exceptions
{
    public class InvalidCommandParameterException : Exception
    {
        public InvalidCommandParameterException(Type expectedType, Type actualType)
            : base($"Invalid type for parameter. Expected Type: {expectedType}, but received Type: {actualType}") { }
    }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>Runs Command with the event's args each time the attached view raises the event named EventName.</summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        /// <summary>
        /// Only EventName and Command exist here, while the toolkit's behavior also has
        /// CommandParameter and EventArgsConverter, so the command in this stub always receives the
        /// raw event args.
        /// </summary>
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

        EventInfo eventInfo;
        Delegate handler;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            // A behavior has no binding context of its own: it follows the view's, as in the toolkit.
            SetBinding(BindingContextProperty, new Binding(nameof(BindingContext), source: bindable));
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException($"EventToCommandBehavior: Couldn't resolve the event {EventName}.", nameof(EventName));
            handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnTriggerHandled)).CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            eventInfo?.RemoveEventHandler(bindable, handler);
            RemoveBinding(BindingContextProperty);
            base.OnDetachingFrom(bindable);
        }

        void OnTriggerHandled(object sender, object eventArgs)
        {
            if (Command?.CanExecute(eventArgs) == true) Command.Execute(eventArgs);
        }
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Has none of the toolkit Expander's Header, IsExpanded or expand and collapse behavior; it
    /// only shows its Content.
    /// </summary>
    public class Expander : ContentView { }
}

// These namespaces are only named in using lines of the project; each needs a type to exist.
namespace Xamarin.CommunityToolkit.Extensions { static class NamespaceAnchor { } }
namespace Xamarin.CommunityToolkit.Helpers { static class NamespaceAnchor { } }
namespace Xamarin.CommunityToolkit.UI.Views.Options { static class NamespaceAnchor { } }
