/*
 * Renders a Markdown string as HTML. Setting Content converts it with Markdig's advanced
 * extensions, sanitizes the HTML, and caches the result in HtmlContent, which BuildRenderTree
 * emits as raw markup.
 */
using System;
using Markdig;
using Ganss.Xss;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZenleRen.Components.Schedule;

public class MarkdownModel : ComponentBase{

    private string? _content;

    [Inject]
    public IHtmlSanitizer HtmlSanitizer { get; set; }
    
    [Parameter]
    public string? Content
    {
        get => _content;
        set
        {
            _content = value;
            HtmlContent = ConvertStringToMarkupString(_content);
        }
    }
 
    public MarkupString HtmlContent { get; private set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, HtmlContent);
    }
 
    private MarkupString ConvertStringToMarkupString(String? value)
    {
        // Reads _content, which the setter assigns before calling this. Null, empty or whitespace
        // content gives an empty MarkupString.
        if (!string.IsNullOrWhiteSpace(_content))
        {
            var pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
            var result = Markdown.ToHtml(value, pipeline);
            return new MarkupString(HtmlSanitizer.Sanitize(result));
        }
        else
        {
            return new MarkupString();
        }
    }
}
