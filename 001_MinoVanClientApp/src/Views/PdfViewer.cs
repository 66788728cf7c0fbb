/*
 * Exposes a PDF viewer control to Xamarin.Forms as a set of delegate-typed bindable properties,
 * one per operation such as opening, searching, jumping to a page and exporting. Each property is
 * declared with BindingMode.OneWayToSource, so a delegate assigned on this view is written into
 * the bound source property, letting the view model call into the viewer rather than the reverse.
 * Whenever the binding context changes, the view caches it as a PdfViewerViewModel and then calls
 * registerDelegates.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;

namespace MinoVan.Client.App.Views
{
	public class PdfViewer : View, IDisposable
	{
		/// <summary>
		/// Holds the current binding context as a PdfViewerViewModel; null while no context is set.
		/// </summary>
		private PdfViewerViewModel _viewModel;

		public PdfViewer()
		{
			// Subscribing here in the constructor means every later BindingContext assignment
			// refreshes the cached view model.
			BindingContextChanged += PdfViewer_BindingContextChanged;
			
		}

		private void PdfViewer_BindingContextChanged(object sender, EventArgs e)
		{
			// A hard cast throws InvalidCastException if the context is any other type, while a
			// null context passes through as null.
			_viewModel = (PdfViewerViewModel) BindingContext;
			// Runs after the field is updated, so it sees the new view model.
			registerDelegates();
		}

		private void registerDelegates()
		{
		}

		private void unregisterDelegates()
		{
		}

		/// <summary>
		/// With OneWayToSource the getter on this view returns whatever delegate was assigned here,
		/// and a binding copies it into the source property.
		/// </summary>
		public static BindableProperty ToggleAnnotationBarProperty =
			BindableProperty.Create("ToggleAnnotationBar", typeof(Action), typeof(PdfViewer), null, BindingMode.OneWayToSource);

		public Action ToggleAnnotationBar
		{
			get { return (Action)GetValue(ToggleAnnotationBarProperty); }
			set { SetValue(ToggleAnnotationBarProperty, value); }
		}

		public static BindableProperty OpenPdfProperty = BindableProperty.Create("OpenPdf", typeof(Action<string>), typeof(PdfViewer), null, BindingMode.OneWayToSource);

		public Action<string> OpenPdf 
		{
			get { return (Action<string>)GetValue(OpenPdfProperty); }
			set { SetValue(OpenPdfProperty, value); }
		}


		public static BindableProperty ExtractAnnotationsProperty =
			BindableProperty.Create("ExtractAnnotations", typeof(Func<string>), typeof(PdfViewer), null, BindingMode.OneWayToSource);

		/// <summary>
		/// Unlike the Action properties, this returns a string to the caller.
		/// </summary>
		public Func<string> ExtractAnnotations
		{
			get { return (Func<string>) GetValue(ExtractAnnotationsProperty); }
			set { SetValue(ExtractAnnotationsProperty, value); }
		}

		public static BindableProperty JumpToAnnotationProperty =
			BindableProperty.Create("JumpToAnnotation", typeof(Action<AnnotationViewModel>), typeof(PdfViewer), null, BindingMode.OneWayToSource);

		public Action<AnnotationViewModel> JumpToAnnotation
		{
			get { return (Action<AnnotationViewModel>)GetValue(JumpToAnnotationProperty); }
			set { SetValue(JumpToAnnotationProperty, value); }
		}

		public static BindableProperty SetupOutlineProperty =
			BindableProperty.Create("SetupOutline", typeof(Action), typeof(PdfViewer), null, BindingMode.OneWayToSource);

		public Action SetupOutline
		{
			get { return (Action)GetValue(SetupOutlineProperty); }
			set { SetValue(SetupOutlineProperty, value); }
		}

		public static BindableProperty JumpToPageProperty =
			BindableProperty.Create("JumpToPage", typeof(Action<int>), typeof(PdfViewer), null, BindingMode.OneWayToSource);

		public Action<int> JumpToPage
		{
			get { return (Action<int>)GetValue(JumpToPageProperty); }
			set { SetValue(JumpToPageProperty, value); }
		}

		/// <summary>
		/// The caller awaits the returned task to get a bool result.
		/// </summary>
		public static BindableProperty SetupThumbnailsProperty =
			BindableProperty.Create("SetupThumbnails", typeof(Func<Task<bool>>), typeof(PdfViewer), null, BindingMode.OneWayToSource);

		public Func<Task<bool>> SetupThumbnails
		{
			get { return (Func<Task<bool>>)GetValue(SetupThumbnailsProperty); }
			set { SetValue(SetupThumbnailsProperty, value); }
		}

		/// <summary>
		/// Takes a bool argument, as MoveSearchUpDown does.
		/// </summary>
		public static BindableProperty ExportPdfProperty =
			BindableProperty.Create("ExportPdf", typeof(Action<bool>), typeof(PdfViewer), null, BindingMode.OneWayToSource);

		public Action<bool> ExportPdf
		{
			get { return (Action<bool>)GetValue(ExportPdfProperty); }
			set { SetValue(ExportPdfProperty, value); }
		}

		public static BindableProperty SearchPdfTextProperty =
			BindableProperty.Create("SearchPdfText", typeof(Action<string>), typeof(PdfViewer), null, BindingMode.OneWayToSource);

		public Action<string> SearchPdfText
		{
			get { return (Action<string>)GetValue(SearchPdfTextProperty); }
			set { SetValue(SearchPdfTextProperty, value); }
		}

		public static BindableProperty MoveSearchUpDownProperty =
			BindableProperty.Create("MoveSearchUpDown", typeof(Action<bool>), typeof(PdfViewer), null, BindingMode.OneWayToSource);

		public Action<bool> MoveSearchUpDown
		{
			get { return (Action<bool>)GetValue(MoveSearchUpDownProperty); }
			set { SetValue(MoveSearchUpDownProperty, value); }
		}

		public void Dispose()
		{
			
		}
	}
}
