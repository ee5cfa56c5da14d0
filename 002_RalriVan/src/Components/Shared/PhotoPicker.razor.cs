/*
 * Renders a square tile where the user picks an image. The image is shrunk through ImageFiles and
 * the shrunk file is reported back through FileChanged, so the parent holds it through two-way
 * binding. While a file is bound, the tile shows a locally generated preview; otherwise it falls
 * back to CurrentUrl. During selection the processing flag swaps the picture for a spinner and
 * disables the input. Removing clears the local preview, reports null through FileChanged and then
 * raises OnRemove.
 */
namespace RalriVan.Components.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Syncfusion.Blazor.Spinner;

using RalriVan.Services.Notification.Interfaces;
using RalriVan.Utilities;

/// <summary>
/// Square photo picker. It owns no file — the caller holds the
/// <see cref="IBrowserFile"/> — it just shows a preview of it or of the photo already on the
/// server, resized down on the way in.
/// </summary>
public class PhotoPicker : ComponentBase
{
	[Parameter]
	public IBrowserFile? File { get; set; }

	[Parameter]
	public EventCallback<IBrowserFile?> FileChanged { get; set; }

	/// <summary>Photo already on the server, shown until a new one is picked.</summary>
	[Parameter]
	public string? CurrentUrl { get; set; }

	[Parameter]
	public EventCallback OnRemove { get; set; }

	[Inject]
	private IToastService Toast { get; set; } = default!;

	/// <summary>
	/// Preview of the last shrunk file. It is shown only while File is non-null, so a parent that
	/// clears File hides it even though this value stays set.
	/// </summary>
	private string? selectedPreview;
	private bool processing;

	/// <summary>
	/// A bound file wins over the server URL, and an empty CurrentUrl counts as no photo. With no
	/// file and CurrentUrl set to "", the tile shows the add-photo hint.
	/// </summary>
	private string? Preview =>
		File is not null ? selectedPreview :
		!string.IsNullOrEmpty(CurrentUrl) ? CurrentUrl : null;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "ph");

		builder.OpenElement(3, "label");
		builder.AddAttribute(4, "class", "ph-tile " + (this.processing ? "ph-busy" : null));
		builder.AddAttribute(5, "title", Preview is null ? "Adicionar foto" : "Trocar foto");

		if (this.processing)
		{
			builder.OpenComponent<SfSpinner>(7);
			builder.AddComponentParameter(8, "Visible", true);
			builder.AddComponentParameter(9, "Size", "24");
			builder.CloseComponent();
		}
		else if (Preview is not null)
		{
			builder.OpenElement(10, "img");
			builder.AddAttribute(11, "src", Preview);
			builder.AddAttribute(12, "alt", "Foto");
			builder.CloseElement();
			builder.AddMarkupContent(14, "\n            ");
			builder.AddMarkupContent(15, "<span class=\"ph-change\">Trocar</span>");
		}
		else
		{
			builder.AddMarkupContent(16, "<span class=\"e-icons e-image ph-icon\"></span>\n            ");
			builder.AddMarkupContent(17, "<span class=\"ph-hint\">Adicionar foto</span>");
		}

		// The InputFile sits inside the label, so a click anywhere on the tile opens the file
		// chooser.
		builder.OpenComponent<InputFile>(18);
		builder.AddComponentParameter(19, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, SelectAsync));
		builder.AddComponentParameter(20, "accept", "image/*");
		builder.AddComponentParameter(21, "disabled", this.processing);
		builder.CloseComponent();

		builder.CloseElement();

		// Shown only when the parent listens to OnRemove and there is a photo to remove. It is
		// hidden while processing, so a removal cannot interleave with a pending shrink.
		if (OnRemove.HasDelegate && Preview is not null && !this.processing)
		{
			builder.OpenElement(22, "button");
			builder.AddAttribute(23, "type", "button");
			builder.AddAttribute(24, "class", "ph-remove");
			builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveAsync));
			builder.AddContent(27, "Remover");
			builder.CloseElement();
		}

		builder.CloseElement();
	}

	private async Task SelectAsync(InputFileChangeEventArgs e)
	{
		this.processing = true;
		try
		{
			// If shrinking or building the preview throws, FileChanged is not invoked, so the
			// parent keeps its previous file and only the error toast appears.
			var file = await ImageFiles.ShrinkAsync(e.File, ImagePurpose.Photo);
			this.selectedPreview = await ImageFiles.PreviewAsync(file);
			// The preview is stored before the parent is told, so when the parent re-renders with
			// the new File the tile already has its picture.
			await FileChanged.InvokeAsync(file);
		}
		catch (Exception)
		{
			this.Toast.Error("Não foi possível abrir essa imagem. Use uma foto JPG ou PNG.");
		}
		finally
		{
			this.processing = false;
		}
	}

	private async Task RemoveAsync()
	{
		this.selectedPreview = null;
		// The bound file is cleared before OnRemove runs, so the parent's handler already sees
		// File as null.
		await FileChanged.InvokeAsync(null);
		await OnRemove.InvokeAsync();
	}
}
