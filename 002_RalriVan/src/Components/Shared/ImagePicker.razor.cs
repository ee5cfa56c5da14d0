/*
 * Lets the user pick one image, shrinks it for the chosen Purpose and hands the shrunk file to the
 * parent through the File/FileChanged binding pair. The preview shows the newly picked file when
 * one is bound, otherwise the saved CurrentUrl, otherwise an empty prompt. While a pick is
 * processed here or the parent reports Busy, the file input is disabled and a spinner takes the
 * Remove button's place.
 */
using RalriVan.Services.Notification.Interfaces;
using RalriVan.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Spinner;

namespace RalriVan.Components.Shared;

public class ImagePicker : ComponentBase
{
    [Inject]
    private IToastService Toast { get; set; } = null!;

    [Parameter]
    public IBrowserFile? File { get; set; }

    [Parameter]
    public EventCallback<IBrowserFile?> FileChanged { get; set; }

    /// <summary>URL da imagem já salva, se houver.</summary>
    [Parameter]
    public string? CurrentUrl { get; set; }

    /// <summary>Whether what this is for is a photo of something, or a banner.</summary>
    [Parameter]
    public ImagePurpose Purpose { get; set; } = ImagePurpose.Banner;

    /// <summary>Callback para quando a imagem é removida.</summary>
    [Parameter]
    public EventCallback OnRemove { get; set; }

    /// <summary>True while the picked image is being uploaded by the parent.</summary>
    [Parameter]
    public bool Busy { get; set; }

    private string? selectedPreview;
    private bool processing;

    /// <summary>
    /// A bound File wins over CurrentUrl and shows the preview built in SelectAsync; a File that
    /// the parent set without a pick here has no such preview, so the prompt shows instead.
    /// </summary>
    private string? Preview
    {
        get
        {
            if (File != null)
                return selectedPreview;

            if (!string.IsNullOrEmpty(CurrentUrl))
                return CurrentUrl;

            return null;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Local processing and the parent's upload both count as working.
        var working = processing || Busy;
        var preview = Preview;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "upload-row");

        builder.OpenElement(2, "label");
        // When idle, the null leaves just the base class.
        builder.AddAttribute(3, "class", "upload-trigger " + (working ? "upload-busy" : null));
        // A null title is left out of the markup, so the hint appears only when there is an image
        // to replace.
        builder.AddAttribute(4, "title", preview == null ? null : "Trocar imagem");

        if (preview == null)
        {
            builder.AddMarkupContent(5,
                "<span class=\"upload-empty\"><span class=\"e-icons e-image\"></span>Escolher imagem</span>");
        }
        else
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "image-preview");
            builder.OpenElement(8, "img");
            builder.AddAttribute(9, "src", preview);
            builder.AddAttribute(10, "alt", "Pré-visualização");
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n<span class=\"image-edit e-icons e-edit\"></span>");
            builder.CloseElement();
        }

        // The InputFile sits inside the label, so clicking the preview or the prompt opens the
        // file dialog.
        builder.OpenComponent<InputFile>(12);
        builder.AddComponentParameter(13, "OnChange",
            EventCallback.Factory.Create<InputFileChangeEventArgs>(this, SelectAsync));
        builder.AddComponentParameter(14, "accept", "image/*");
        builder.AddComponentParameter(15, "disabled", working);
        builder.CloseComponent();

        builder.CloseElement();

        if (working)
        {
            builder.OpenComponent<SfSpinner>(16);
            builder.AddComponentParameter(17, "Visible", true);
            builder.AddComponentParameter(18, "Size", "20");
            builder.CloseComponent();
        }
        else if (OnRemove.HasDelegate && preview != null)
        {
            builder.OpenComponent<SfButton>(19);
            builder.AddComponentParameter(20, "CssClass", "e-flat e-small");
            builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveAsync));
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(content => content.AddContent(23, "Remover")));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private async Task SelectAsync(InputFileChangeEventArgs e)
    {
        // Set before the first await; the async handler re-renders when it yields, so the spinner
        // shows while the image is shrunk.
        processing = true;
        try
        {
            var resized = await ImageFiles.ShrinkAsync(e.File, Purpose);
            selectedPreview = await ImageFiles.PreviewAsync(resized);
            // The preview is stored before the parent is told, so the render that follows the new
            // File already has it.
            await FileChanged.InvokeAsync(resized);
        }
        catch (Exception)
        {
            Toast.Error("Não foi possível abrir essa imagem. Use uma imagem JPG ou PNG.");
        }
        finally
        {
            // Cleared on success and failure alike; the re-render after the handler completes
            // removes the spinner.
            processing = false;
        }
    }

    private async Task RemoveAsync()
    {
        // Clears the local preview, unbinds the file, then lets the parent drop the saved image,
        // so Preview falls back to CurrentUrl until the parent clears it.
        selectedPreview = null;
        await FileChanged.InvokeAsync(null);
        await OnRemove.InvokeAsync();
    }
}
