/*
 * Shows the image replacement options screen with the injected view model as its binding context.
 * On appearing it hands that view model the image selected through ImageNavigationService, or
 * checks saved app state when no image is selected, and on disappearing it clears the selection.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls; 
using OOFindReplace.Desktop.Models; 
using OOFindReplace.Desktop.Services; 
using OOFindReplace.Desktop.ViewModels; 
namespace OOFindReplace.Desktop.Views
{
	public partial class ImageReplacementOptionsPage : ContentPage
	{
		private ImageReplacementOptionsViewModel _viewModel;
		private readonly AppStateService _appStateService;
		public ImageReplacementOptionsPage(ImageReplacementOptionsViewModel viewModel, AppStateService appStateService)
		{
			InitializeComponent();
			_viewModel = viewModel;
			_appStateService = appStateService;
			BindingContext = _viewModel;
		}
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// Get the image from the navigation service
			var imageInfo = ImageNavigationService.GetSelectedImage();
			if (imageInfo != null)
			{
				_viewModel.SetImageInfo(imageInfo);
			}
			else
			{
				// Fallback: look in the saved app state
				await TryFindImageInAppState();
			}
		}
		/// <summary>
		/// Reaches the extracted image list only when the state and every level of the path to it
		/// are non-null; exceptions from loading are caught, so OnAppearing still completes.
		/// </summary>
		private async Task TryFindImageInAppState()
		{
			try
			{
				var state = await _appStateService.LoadStateAsync();
				if (state?.ImageExtractionState?.ExtractedImages != null)
				{
					var images = state.ImageExtractionState.ExtractedImages;
				}
			}
			catch (Exception)
			{
			}
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// The next appearance sees no selected image, and so takes the saved-state branch,
			// unless a new image is selected before it.
			ImageNavigationService.ClearSelectedImage();
		}
		// Passes the image info on to the view model
		public void SetImageInfo(ImageInfo imageInfo)
		{
			_viewModel?.SetImageInfo(imageInfo);
		}
	}
}
