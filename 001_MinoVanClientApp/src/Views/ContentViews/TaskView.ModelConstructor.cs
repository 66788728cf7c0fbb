/*
 * Constructs the task view: the XAML is loaded first, the factory is then read from the view's
 * resources, the view binds to itself, and only then is Initialize called with the model.
 */
using MinoVan.Client.App.Green.Core.Contracts.Models;
using MinoVan.Client.App.Green.Core.Contracts.Services;
using MinoVan.Client.App.Green.Core.Models.Security;
using MinoVan.Client.App.Green.Factories.Tasks;
using MinoVan.Client.App.Green.Factories.Tasks.Interfaces;
using MinoVan.Client.App.Green.Helpers.Dialogs;
using MinoVan.Client.App.Green.ViewModels.Tasks;
using MinoVan.Client.App.Green.ViewModels.Tasks.Helpers.Events;
using MinoVan.Client.App.Operation.Helpers.Tasks.Categories;
using MinoVan.Client.App.Operation.Helpers.Tasks.Subscriptions;
using MinoVan.Models.Shared;
using MinoVan.Models.Shared.Interfaces.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TaskView : ContentView
	{
		/// <summary>
		/// Passes a null model to the model constructor.
		/// </summary>
		public TaskView() : this(null)
		{

		}

		public TaskView(IModel<ISubscription> model)
		{
			InitializeComponent();
			// Resources exist only after InitializeComponent; `as` yields null if the entry is
			// missing or of another type.
			objMainFactory = this.Resources["objMainFactory"] as MainViewModelFactory;
			this.BindingContext = this;
			// Runs last, once objMainFactory and the binding context are already set.
			Initialize(model);
		}
	}
}
