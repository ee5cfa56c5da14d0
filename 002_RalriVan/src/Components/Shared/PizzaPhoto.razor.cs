/*
 * Shows and edits the photo of one flavour row in the pizza editor by writing straight into the
 * bound OptionRow. NewImage and NewPreview hold a picked file, and ImageRemoved marks the stored
 * ImageUrl for removal. Picking is offered only once the row has an Id; until then the tile is
 * greyed out with a hint to save first. Selection shrinks the file through ImageFiles while a
 * spinner shows. A failure ends in an error toast and leaves the row unchanged.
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
/// Photo of one pizza flavour inside the flavours-by-half editor. The flavour has to exist
/// server-side before it has an id to upload under.
/// </summary>
public class PizzaPhoto : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public PizzaEditor.OptionRow Row { get; set; } = default!;

    [Inject]
    private IToastService Toast { get; set; } = default!;

    private bool processing;

    /// <summary>
    /// A newly picked preview comes first, then the stored URL unless it is marked removed. For
    /// example, ImageUrl set, ImageRemoved true and NewPreview null give null, so the placeholder
    /// icon shows.
    /// </summary>
    private string? Preview =>
		this.Row.NewPreview ??
		(this.Row.ImageRemoved ? null : this.Row.ImageUrl);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pzp");

        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "pzp-tile " + (!this.Row.Id.HasValue ? "pzp-off" : null));
        builder.AddAttribute(5, "title", !this.Row.Id.HasValue ? "Salve a pizza para pôr a foto deste sabor" : "Foto do sabor");

        if (this.processing)
        {
            builder.OpenComponent<SfSpinner>(7);
            builder.AddComponentParameter(8, "Visible", true);
            builder.AddComponentParameter(9, "Size", "16");
            builder.CloseComponent();
        }
        else if (Preview is { } preview)
        {
            builder.OpenElement(10, "img");
            builder.AddAttribute(11, "src", preview);
            builder.AddAttribute(12, "alt");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(14, "<span class=\"e-icons e-image\"></span>");
        }

        // Without an Id the input is left out entirely, so clicking the tile opens no file
        // chooser.
        if (this.Row.Id.HasValue)
        {
            builder.OpenComponent<InputFile>(15);
            builder.AddComponentParameter(16, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, SelectAsync));
            builder.AddComponentParameter(17, "accept", "image/*");
            builder.AddComponentParameter(18, "disabled", this.processing);
            builder.CloseComponent();
        }

        builder.CloseElement();

        // The remove button depends only on there being a preview, so it can show on a row without
        // an Id that already has a stored URL.
        if (Preview is not null && !this.processing)
        {
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "pzp-remove");
            builder.AddAttribute(22, "title", "Remover foto");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Remove));
            builder.AddMarkupContent(25, "<span class=\"e-icons e-close\"></span>");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task SelectAsync(InputFileChangeEventArgs e)
    {
		this.processing = true;
		try
		{
			var file = await ImageFiles.ShrinkAsync(e.File, ImagePurpose.Photo);
			// The row is mutated in place and no callback notifies the parent; the parent sees the
			// changes when it reads the row.
			this.Row.NewPreview = await ImageFiles.PreviewAsync(file);
			this.Row.NewImage = file;
			// Picking a new image cancels any earlier removal mark.
			this.Row.ImageRemoved = false;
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

    private void Remove()
    {
        this.Row.NewImage = null;
        this.Row.NewPreview = null;
        // Set only when a stored URL exists. A row holding only a fresh, unsaved pick is cleared
        // by nulling NewImage, and the flag stays false.
        this.Row.ImageRemoved = this.Row.ImageUrl is not null;
    }
}
