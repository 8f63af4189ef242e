/*
 * Backs the attached DocumentXaml property for TextBlocks. Whenever the string changes, it is
 * wrapped in a TextBlock element in the WPF presentation namespace and parsed with XamlReader. The
 * parsed inlines then replace the target's old ones. Top-level hyperlinks get a handler that opens
 * their address through the shell.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace PoweredBy.BA.Helpers;

public class TextBlockHelper
{
    public static readonly DependencyProperty DocumentXamlProperty =
        DependencyProperty.RegisterAttached("DocumentXaml", typeof(string),
            typeof(TextBlockHelper), new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = false,
                PropertyChangedCallback = SetXaml
            });

    public static string GetDocumentXaml(DependencyObject obj)
    {
        return (string)obj.GetValue(DocumentXamlProperty);
    }

    public static void SetDocumentXaml(DependencyObject obj, string value)
    {
        obj.SetValue(DocumentXamlProperty, value);
    }

    private static void SetXaml(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
        // The cast throws if the property is set on anything other than a TextBlock.
        var textBlock = (TextBlock)sender;
        textBlock.Inlines.Clear();

        GetInlines(sender).ForEach(el => textBlock.Inlines.Add(el));
    }

    private static List<Inline> GetInlines(DependencyObject sender)
    {
        TextBlock textBlock;

        using (MemoryStream stream = new MemoryStream())
        using (StreamWriter writer = new StreamWriter(stream))
        {
            string documentXaml = GetDocumentXaml(sender);
            // The value must be valid inline XAML content; markup errors throw from
            // XamlReader.Load.
            string xamlData = $"<TextBlock xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">{documentXaml}</TextBlock>";
            writer.Write(xamlData);
            writer.Flush();
            stream.Position = 0;
            textBlock = (TextBlock)XamlReader.Load(stream);
            AttachHyperlinkNavigate(textBlock);
        }

        List<Inline> result = textBlock.Inlines.ToList();
        // Inlines are copied, then cleared from the temporary TextBlock, because an inline can
        // have only one parent and must be detached before SetXaml adds it to the target.
        textBlock.Inlines.Clear();
        return result;
    }

    private static void AttachHyperlinkNavigate(TextBlock messageContent)
    {
        // Only top-level inlines are scanned; a Hyperlink nested inside a Span or Bold gets no
        // handler.
        foreach (var inlineElement in messageContent.Inlines)
        {
            if (inlineElement is Hyperlink hyperlink)
            {
                hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            }
        }
    }

    private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute lets the shell open the address in the default handler.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }
}
