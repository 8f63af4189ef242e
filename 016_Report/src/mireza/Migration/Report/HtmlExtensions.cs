/*
 * Writes a self-contained HTML migration report to a StreamWriter through extension methods that
 * each append one fragment of markup. A caller starts with AddHtmlHeader (doctype, head, embedded
 * CSS, opening body), then a user or full report header, then content blocks, tables and rows, and
 * ends with the footer. The methods only append text and keep no state, so correct nesting depends
 * entirely on the order in which callers invoke them. The row and cell methods rely on CSS class
 * names defined in the header. Images are embedded as base64 data URIs, so the report needs no
 * external files.
 */
namespace mireza.Migration.Report
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Net;

    /// <summary>
    /// Extensions methods for Html output
    /// </summary>
    public static class HtmlExtensions
    {
        /// <summary>
        /// Percent-encoded SVG document written as a complete data URI, so it can be placed
        /// directly in an img src attribute without any further encoding.
        /// </summary>
        public const string ImageCm = "data:image/svg+xml;charset=US-ASCII,%3C%3Fxml%20version%3D%221.0%22%20encoding%3D%22utf-8%22%3F%3E%3C!DOCTYPE%20svg%20PUBLIC%20%22-%2F%2FW3C%2F%2FDTD%20SVG%201.1%2F%2FEN%22%20%22http%3A%2F%2Fwww.w3.org%2FGraphics%2FSVG%2F1.1%2FDTD%2Fsvg11.dtd%22%3E%3Csvg%20version%3D%221.1%22%20id%3D%22Layer_1%22%20xmlns%3D%22http%3A%2F%2Fwww.w3.org%2F2000%2Fsvg%22%20xmlns%3Axlink%3D%22http%3A%2F%2Fwww.w3.org%2F1999%2Fxlink%22%20x%3D%220px%22%20y%3D%220px%22%20%20width%3D%22225.8px%22%20height%3D%2241.6px%22%20viewBox%3D%220%200%20225.8%2041.6%22%20enable-background%3D%22new%200%200%20225.8%2041.6%22%20xml%3Aspace%3D%22preserve%22%3E%3Cg%20id%3D%22_x23_ffffffff%22%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M7.6%2C14.3c0.4-0.2%2C0.5-0.5%2C0.7-0.9c0%2C0.2%2C0%2C0.6%2C0%2C0.8l-0.2%2C0c-1.9%2C2.8-2.8%2C6.2-2.2%2C9.6%20%20C6%2C24.9%2C6.4%2C26%2C6.7%2C27.1c-0.9-1.9-1.3-4-1.4-6.1c0-1.2%2C0.4-2.4%2C0.5-3.6l0.3-0.1c0-0.1%2C0-0.3-0.1-0.4C6.6%2C16.1%2C7.1%2C15.2%2C7.6%2C14.3z%22%20%20%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M31.2%2C21.3c0.4-0.3%2C1.4-0.4%2C1.7%2C0.2c0%2C0.5-0.6-0.2-0.8-0.1C31.9%2C21.4%2C31.4%2C21.4%2C31.2%2C21.3z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M30.6%2C22.1C31.4%2C21.7%2C30.6%2C23%2C30.6%2C22.1z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M44%2C26.7C43.8%2C26.5%2C43.8%2C26.5%2C44%2C26.7z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M44%2C26.7C44.1%2C26.8%2C44.1%2C26.8%2C44%2C26.7z%22%2F%3E%3C%2Fg%3E%3Cg%20id%3D%22_x23_16618bff%22%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M20.8%2C4.3C23.5%2C1.6%2C27.3%2C0%2C31.1%2C0c3.5-0.1%2C7.1%2C1.2%2C9.7%2C3.4c2.5%2C2.1%2C4.3%2C5.1%2C5%2C8.3c2.6%2C0.1%2C5.2%2C1.2%2C7%2C3.1%20%20c2.3%2C2.2%2C3.4%2C5.4%2C3.1%2C8.6c-0.3%2C3.1-2%2C5.9-4.5%2C7.7c1.9-1.8%2C3.3-4.2%2C3.3-6.8c0.2-3.8-2.2-7.6-5.7-9c-1.8-0.7-3.7-0.9-5.6-0.5%20%20c-0.1-3.2-1.4-6.3-3.7-8.5c-2.8-2.8-7-4-10.9-3.2c-1.8%2C0.4-3.5%2C1.2-5%2C2.3C22.9%2C4.9%2C21.9%2C4.6%2C20.8%2C4.3z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M0.5%2C23.1c-0.1%2C0.2-0.3%2C0.4-0.4%2C0.6c-0.2-3%2C0.1-6.1%2C1.4-8.8C3.6%2C10.2%2C8%2C6.7%2C13%2C5.8%20M13%2C5.8%20%20c3.2-0.7%2C6.7-0.2%2C9.7%2C1.1c2.7%2C1.2%2C5%2C3.2%2C6.6%2C5.7C28.4%2C13%2C27.7%2C14%2C26.6%2C14c-3.1-2.6-7-4.8-11.2-4.2c-3%2C0.3-5.5%2C2.3-7.2%2C4.7%20%20c-1.7%2C2.3-2.5%2C5.3-2.2%2C8.2c0.6%2C6.5%2C6.3%2C12.1%2C12.8%2C12.7c2.4%2C0.2%2C4.8-0.3%2C7-1.3c-3.5%2C2.8-8.3%2C4-12.7%2C3.2c-4-0.7-7.7-3-10.1-6.3%20%20c-1.5-2-2.6-4.8-3.1-7.3%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M79.7%2C16.4c0.8%2C0%2C1.6%2C0%2C2.4%2C0c0%2C6.5%2C0%2C12.9%2C0%2C19.4c-0.8%2C0-1.6%2C0-2.5%2C0C79.7%2C29.4%2C79.7%2C22.9%2C79.7%2C16.4z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M121.4%2C16.5c0.8%2C0%2C1.6%2C0%2C2.4%2C0c0.1%2C6.5-0.1%2C13%2C0.1%2C19.4c-0.7%2C0-1.5%2C0-2.2%2C0c0-0.7-0.1-1.5-0.1-2.2%20%20c-1.5%2C2.7-5.3%2C3.3-7.7%2C1.5c-2.1-1.6-2.8-4.5-2.4-7.1c0.2-2%2C1.3-4%2C3.2-5c2.1-1.2%2C5.2-0.9%2C6.7%2C1.2C121.4%2C21.7%2C121.4%2C19.1%2C121.4%2C16.5%20%20%20M116.6%2C24.5c-1.6%2C0.6-2.5%2C2.2-2.6%2C3.8c-0.2%2C1.8%2C0.1%2C3.8%2C1.5%2C5.1c1.5%2C1.3%2C4%2C1%2C5.2-0.6c1.1-1.4%2C0.7-3.3%2C0.7-5%20%20C121.5%2C25.4%2C118.8%2C23.6%2C116.6%2C24.5z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M150%2C16.8c1.2-0.3%2C2.6%2C0.4%2C2.7%2C1.8c0.3%2C1.8-2.1%2C2.9-3.5%2C1.9C147.8%2C19.5%2C148.3%2C17%2C150%2C16.8z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M67%2C19.8c2.9-2.9%2C7.6-3.3%2C11.3-1.9c0%2C0.7-0.3%2C1.4-0.5%2C2c-2.5-1-5.5-1.1-7.8%2C0.4c-2.1%2C1.3-3%2C3.8-3%2C6.2%20%20c-0.1%2C2.4%2C0.7%2C5%2C2.7%2C6.5c2.4%2C1.6%2C5.6%2C1.5%2C8.2%2C0.5c0.2%2C0.7%2C0.3%2C1.3%2C0.5%2C2c-2.2%2C0.9-4.7%2C1-7%2C0.7c-2.8-0.5-5.3-2.4-6.3-5%20%20C63.6%2C27.3%2C64.1%2C22.6%2C67%2C19.8z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M126.8%2C20.4c0.1-1%2C0-2%2C0.3-2.9c1.8%2C0.1%2C3.6%2C0%2C5.3%2C0c1.3%2C4.2%2C2.6%2C8.5%2C3.5%2C12.8c1-4.3%2C2.3-8.6%2C3.9-12.8%20%20c1.1%2C0.1%2C2.3%2C0%2C3.4%2C0.1l0.2%2C0.2c0.4-0.5%2C1.2-0.2%2C1.7-0.1c0.2%2C6.1%2C0.7%2C12.2%2C1%2C18.3c-1.4%2C0-2.7%2C0-4.1%2C0c-0.2-4.9-0.4-9.9-0.5-14.8%20%20c-1.3%2C4.9-2.8%2C9.6-4.3%2C14.4c-1%2C0.3-2.2%2C0.1-3.3%2C0.1c-0.9-3.3-1.9-6.6-2.7-9.9c-0.3-1.5-0.8-3-0.8-4.6c-0.1%2C0.7-0.3%2C1.4-0.3%2C2.2%20%20c0%2C4.2-0.3%2C8.5-0.5%2C12.7c-1.3%2C0-2.6%2C0-3.9%2C0C126.1%2C30.7%2C126.5%2C25.5%2C126.8%2C20.4z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M194%2C20c1.4-0.3%2C2.7-0.7%2C4-1.1c0%2C1.2%2C0%2C2.4%2C0%2C3.6c1%2C0%2C2%2C0%2C3%2C0c0%2C1%2C0%2C2%2C0%2C3c-1%2C0-2%2C0-3%2C0c0%2C1.6%2C0%2C3.3%2C0%2C4.9%20%20c0%2C0.7%2C0%2C1.5%2C0.6%2C2c0.7%2C0.5%2C1.5%2C0.3%2C2.3%2C0.2c0%2C1.1%2C0%2C2.1%2C0%2C3.2c-1.7%2C0.4-3.7%2C0.6-5.3-0.4c-1.2-0.8-1.6-2.3-1.7-3.6%20%20c-0.1-2.1%2C0-4.2%2C0-6.3c-0.6%2C0-1.2%2C0-1.8%2C0c0-1%2C0-2%2C0-3c0.6%2C0%2C1.2%2C0%2C1.8%2C0C194%2C21.7%2C194%2C20.8%2C194%2C20z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M26.8%2C22.2c1.3-0.9%2C2.9-1.8%2C4.5-1.6c1.1%2C0.1%2C2.3%2C0.7%2C2.7%2C1.8c0.5%2C1.4%2C0%2C2.9-0.4%2C4.3%20%20c2.4-0.5%2C4.1-2.6%2C6.6-2.6c2.3-0.1%2C4%2C1.9%2C5.1%2C3.7c1.8%2C3.3%2C3.8%2C6.5%2C6.7%2C8.9c0.8%2C0.7%2C1.7%2C1.2%2C2.7%2C1.5c-2.2-0.2-4.5-0.7-6.3-2%20%20c-2.6-2-4.2-5-6.3-7.5c-1.2-1.3-3.1-1.2-4.7-0.8c-0.7-0.5-1.5-0.8-2.3-1c1.5%2C0.6%2C2.6%2C1.8%2C3.1%2C3.3c-1.7-0.5-3.6-0.7-5.1%2C0.3%20%20c-1.8%2C1.2-3.9%2C2.1-6.1%2C1.9c1.7-1.4%2C3.1-3.3%2C3.4-5.6c0.1-0.8-0.2-2-1.1-2.1c-1-0.2-1.9%2C0.4-2.7%2C0.9c-2.2%2C1.4-4.4%2C2.8-6.7%2C3.9%20%20c-2.2%2C1-4.7%2C1.9-7.1%2C1.6c2-0.4%2C3.9-1.3%2C5.5-2.5C21.3%2C26.7%2C23.9%2C24.2%2C26.8%2C22.2%20M44%2C26.7C44.1%2C26.8%2C44.1%2C26.8%2C44%2C26.7%20%20C43.8%2C26.5%2C43.8%2C26.5%2C44%2C26.7z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M176.2%2C22.6c0.7-0.4%2C1.6-0.4%2C2.4-0.4c0%2C1.3%2C0%2C2.6%2C0%2C3.9c-0.9-0.1-1.9-0.2-2.7%2C0.3c-0.9%2C0.4-1.4%2C1.5-1.4%2C2.4%20%20c0%2C2.3%2C0%2C4.7%2C0%2C7c-1.4%2C0-2.8%2C0-4.2%2C0c0-4.5%2C0.1-8.9%2C0-13.4c1.2%2C0%2C2.3%2C0%2C3.5%2C0c0.1%2C0.9%2C0.1%2C1.7%2C0.2%2C2.6%20%20C174.5%2C24.1%2C175.2%2C23.1%2C176.2%2C22.6z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M180.2%2C23.4c2.3-1.1%2C5.1-1.5%2C7.6-0.9c1.9%2C0.5%2C3.2%2C2.3%2C3.4%2C4.2c0.3%2C3.1-0.1%2C6.1%2C0.3%2C9.2c-1.3%2C0-2.5%2C0-3.8%2C0%20%20c-0.1-0.4-0.2-0.9-0.2-1.3c-1.7%2C1.9-4.9%2C2.3-6.9%2C0.6c-1.9-1.6-1.8-5%2C0.2-6.5c1.8-1.4%2C4.1-1.7%2C6.3-1.6c0-0.7-0.3-1.4-1-1.7%20%20c-1.7-0.6-3.6%2C0-5.2%2C0.7C180.7%2C25.1%2C180.4%2C24.3%2C180.2%2C23.4%20M184%2C30.3c-0.9%2C0.6-0.9%2C2.1%2C0%2C2.7c1.1%2C0.6%2C2.6%2C0%2C3-1.2%20%20c0.2-0.7%2C0.1-1.5%2C0.1-2.3C186.1%2C29.6%2C184.9%2C29.6%2C184%2C30.3z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M207.5%2C22.3c2.3-0.4%2C4.9%2C0%2C6.6%2C1.7c3%2C3%2C2.6%2C9-1.2%2C11.2c-2.8%2C1.6-6.8%2C1.3-9.1-1.1c-1.9-2.1-2.2-5.4-1.1-8%20%20C203.5%2C24.1%2C205.4%2C22.7%2C207.5%2C22.3%20M208.5%2C25.2c-1.4%2C0.3-2%2C1.8-2.1%2C3.1c-0.1%2C1.4%2C0%2C3%2C0.9%2C4.1c0.8%2C1%2C2.5%2C1%2C3.4%2C0.1%20%20c0.9-1%2C1-2.3%2C1-3.6c-0.1-1.1-0.3-2.4-1.2-3.2C210%2C25.2%2C209.2%2C25.1%2C208.5%2C25.2z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M89.3%2C22.4c2-0.3%2C4.1%2C0.2%2C5.6%2C1.7c1.5%2C1.5%2C2.1%2C3.8%2C1.9%2C5.9c-0.1%2C1.7-0.8%2C3.4-2.1%2C4.5%20%20c-2.5%2C2.3-7%2C2.3-9.3-0.4c-1.8-2.1-2-5.1-1.1-7.6C85%2C24.3%2C87%2C22.7%2C89.3%2C22.4%20M88.9%2C24.5c-1.8%2C0.7-2.6%2C2.8-2.6%2C4.7%20%20c-0.1%2C1.9%2C0.7%2C4%2C2.4%2C4.9c1.5%2C0.8%2C3.5%2C0.2%2C4.5-1.2c1.4-2%2C1.4-5%2C0-7C92.3%2C24.3%2C90.4%2C23.8%2C88.9%2C24.5z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M155.2%2C26.1c0.9-2.3%2C3.2-4.1%2C5.7-3.9c1.4%2C0%2C2.8%2C0.8%2C3.6%2C2c0-0.6%2C0.1-1.1%2C0.1-1.7c1.2%2C0%2C2.4%2C0%2C3.6%2C0%20%20c-0.2%2C4%2C0%2C8-0.1%2C12c0%2C1.9-0.5%2C3.9-1.9%2C5.3c-1.4%2C1.3-3.4%2C1.8-5.3%2C1.8c-1.7%2C0-3.5-0.2-5.1-1c0-1.1%2C0.5-2.2%2C0.7-3.2%20%20c1.8%2C0.9%2C4%2C1.5%2C5.9%2C0.5c1.4-0.7%2C1.6-2.4%2C1.5-3.8c-1.9%2C2.4-5.9%2C2.1-7.8-0.2C154.4%2C31.8%2C154.3%2C28.6%2C155.2%2C26.1%20M160.8%2C25.5%20%20c-1.3%2C0.5-1.9%2C2-1.9%2C3.3c-0.1%2C1.3%2C0.3%2C2.9%2C1.5%2C3.6c1.2%2C0.7%2C3.1%2C0%2C3.4-1.4c0.2-1.2%2C0.2-2.5%2C0.1-3.7%20%20C163.7%2C25.9%2C162.1%2C24.9%2C160.8%2C25.5z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M223.1%2C22.7c0.8-0.6%2C1.8-0.6%2C2.7-0.5c0%2C1.3%2C0%2C2.6%2C0%2C3.9c-0.9-0.1-2-0.2-2.8%2C0.4c-0.8%2C0.5-1.2%2C1.4-1.2%2C2.4%20%20c0%2C2.3%2C0%2C4.7%2C0%2C7c-1.4%2C0-2.8%2C0-4.2%2C0c-0.1-4.4%2C0.2-8.9-0.1-13.4c1.2%2C0%2C2.4%2C0%2C3.5%2C0c0.1%2C0.8%2C0.2%2C1.7%2C0.2%2C2.6%20%20C221.7%2C24.2%2C222.2%2C23.2%2C223.1%2C22.7z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M98.2%2C22.6c0.8%2C0%2C1.6%2C0%2C2.4%2C0c0%2C2.6%2C0%2C5.3%2C0%2C7.9c0.1%2C1.3%2C0.4%2C3%2C1.8%2C3.5c2%2C0.8%2C4.4-0.9%2C4.4-3%20%20c0-2.8%2C0-5.6%2C0-8.4c0.8%2C0%2C1.6%2C0%2C2.5%2C0c0%2C4.4-0.1%2C8.8%2C0.1%2C13.2c-0.7%2C0-1.5%2C0-2.2%2C0c0-0.7-0.1-1.4-0.1-2.1c-1.3%2C2.3-4.6%2C3.2-6.8%2C1.8%20%20c-1.6-1-2.1-3-2.2-4.8C98.2%2C28%2C98.2%2C25.3%2C98.2%2C22.6z%22%2F%3E%20%3Cpath%20fill%3D%22%23FFFFFF%22%20d%3D%22M148.4%2C22.5c1.4%2C0%2C2.7%2C0%2C4.1%2C0c0%2C4.5%2C0.1%2C8.9%2C0%2C13.4c-1.4%2C0-2.8%2C0-4.2%2C0C148.4%2C31.4%2C148.4%2C27%2C148.4%2C22.5z%22%20%20%2F%3E%3C%2Fg%3E%3C%2Fsvg%3E";
        /// <summary>
        /// Characters that mark a value as possibly containing markup; AddItemResultOverviewRow
        /// runs IndexOfAny on this set to decide whether a value is sent through
        /// StringUtil.StripHtmlAgility.
        /// </summary>
        private static readonly char[] testFor = new char[] { '<', '>' };
        /// <summary>
        /// Adds the html header.
        /// </summary>
        /// <param name="sw">The StreamWriter</param>
        public static void AddHtmlHeader(this StreamWriter sw)
        {
            // Opens the document, the head and the style element; the style element stays open
            // until the CSS below and its closing tag are written, so these writes must stay in
            // this order.
            sw.WriteLine(@"<!DOCTYPE html>
<html lang='en'>
<head>
<title>ZenroVo Report</title>
<meta charset='utf-8'>
<style>");
            // These class names are what the row and table methods below depend on: fixedrow1 to
            // fixedrow4 for header and title rows, error for failure rows, columnwrap and left for
            // tables, and AlignCenter and AlignRight for cell alignment. A column count of 1 keeps
            // a single-column layout, while headings span all columns.
            sw.WriteLine(@"
h1, h2, h3, h4, h5{ -moz-column-span: all; -webkit-column-span: all; column-span: all; width: 100%; display: block; color: #0070AD; }
.ltbusernamerow { font-style: italic; }
.fixedrow1 { background-color: #4289C5; color: #FFF; }
.fixedrow2 { background-color: #97C7ED; color: #000; }
.fixedrow3 { background-color: #D6E8F8; color: #333; }
.fixedrow4 { background-color: #F8F8F8; color: #333; }
.columns {
    orphans: 50;
    -moz-column-count: 1;
    -moz-column-gap: 0;
   -webkit-column-count: 1;
    -webkit-column-gap: 0;
    column-gap: 0;
    column-width: auto;
    column-count: 1;
}
table{ -webkit-column-break-inside: avoid; -moz-column-break-inside: avoid; column-break-inside: avoid; padding: 0; margin: 0 auto; border-collapse: collapse; }
td{ padding: 0.5em; }
.left td:first-of-type{ width: 30%; }
.center td:first-of-type{ width: 50%; }
.right td:first-of-type{ width: 70%; }
.detgrid td{ width: 50%; }
.detgrid td:first-of of-type{ width: 50%; }
.detgrid td[colspan='2']{ width: 100%; }
.withdrawn td{ background-color: #CCC; color: #777; }
.passed td{ background-color: #E8F0FF; }
.failed td{ background-color: #FFDDEE; }
.notstarted td{ background-color: #F1F1F1; }
.success td{ background-color: #D2FFDD; }
.skipped td{ background-color: #FFFFFF; color: #777777; }
.error td{ background-color: #FFDDDD; }
.warning td{ background-color: #FFFFDD; }
.withdrawn td :last-of-type, .passed td :last-of-type, .failed td :last-of-type, .success td :last-of-type { text-align: right }
.columnwrap{ width: 100%; margin: 0 auto; font-size: 0.8em; }
.AlignCenter { text-align: center; vertical-align: middle; }
.AlignRight { text-align: right; vertical-align: middle; }
.AlignLeft { text-align: left; vertical-align: middle; }
");
            sw.WriteLine("</style>");
            sw.WriteLine("</head>");
            // The body is left open here; everything the other methods write afterwards lands
            // inside it, with the columns class applied.
            sw.WriteLine("<body bgcolor='#ffffff' class=\"columns\">");
        }

        /// <summary>
        /// Adds the user report header.
        /// </summary>
        /// <param name="sw">The StreamWriter</param>
        /// <param name="customReportTitle">The custom Title</param>
        /// <param name="customImagePath">The custom Image path</param>
        /// <param name="domain">The domain</param>
        /// <param name="userName">The username</param>
        /// <param name="dateString">Date as string</param>
        public static void AddUserReportHeader(this StreamWriter sw, string customReportTitle, string customImagePath, string domain, string userName, string dateString)
        {
            // The default banner opens the header table and its first row; the row and closing
            // table tag appended below assume this opening.
            string imageTag = $"<table class='columnwrap'><tr class='fixedrow1'><td><h1 class=\"AlignCenter\">AppName {mireza.Common.VersionHelper.GetZenroVoVersionName()}Report</h1></td></tr>";
            if (!string.IsNullOrEmpty(customReportTitle))
            {
                // A non-empty custom title replaces the opening table tag as well as the banner,
                // so the caller's string must itself open a table, because the next step appends a
                // row and a closing table tag.
                imageTag = customReportTitle;
            }

            // Domain and user name are HTML-encoded, while dateString and any custom title are
            // written unchanged. The logo markup is appended after the table closes, so it sits
            // below the header table.
            string headerString = imageTag + "<tr class='fixedrow2'><td class=\"AlignCenter\">" + $"<b>Org: {WebUtility.HtmlEncode(domain)} (Build: {mireza.Common.VersionHelper.GetAppVersionString()}, {dateString}) User: {WebUtility.HtmlEncode(userName)}</b></td></tr></table>" + GetLogoImageTag(customImagePath);
            sw.WriteLine(headerString);
        }

        /// <summary>
        /// This function will convert an image (as an Image.FromFile) into a byte[]
        /// </summary>
        /// <param name="imageIn"> The input image</param>
        /// <returns> The Converted Image</returns>
        public static byte[] ImageToByteArray(System.Drawing.Image imageIn)
        {
            // The image is always re-encoded as PNG, whatever its source format; ToArray copies
            // the buffer before the stream is disposed, so the returned array stays valid.
            using (MemoryStream ms = new MemoryStream())
            {
                imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Adds the full report header.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="customReportTitle">The custom Title</param>
        /// <param name="customImagePath">The custom Image path</param>
        /// <param name="domain">The domain</param>
        /// <param name="dateString">Date as string</param>
        public static void AddFullReportHeader(this StreamWriter sw, string customReportTitle, string customImagePath, string domain, string dateString)
        {
            // Same structure as the user header, but the table element carries fixedrow1 itself
            // and the second row shows no user name; a custom title again replaces the opening
            // table tag.
            string imageTag = $"<table class=\"columnwrap fixedrow1\"><tr><td><h1 class=\"columnwrap AlignCenter\">AppName {mireza.Common.VersionHelper.GetZenroVoVersionName()}Report</h1></td></tr>";
            if (!string.IsNullOrEmpty(customReportTitle))
            {
                imageTag = customReportTitle;
            }

            // Only the domain is encoded; the build version and dateString are inserted as they
            // are.
            string headerString = imageTag + "<tr class=\"fixedrow2\"><td class=\"AlignCenter\">" + $"<b>Org: {WebUtility.HtmlEncode(domain)} (Build: {mireza.Common.VersionHelper.GetAppVersionString()}, {dateString})</b></td></tr></table>" + GetLogoImageTag(customImagePath);
            sw.WriteLine(headerString);
        }

        private static string GetLogoImageTag(string customImagePath)
        {
            // The default logo is a bundled bitmap turned into PNG bytes and then base64, wrapped
            // in a link that opens in a named browser window.
            Bitmap bitmap = ImageResources.GetSecondaryBitmap();
            string imageTag = $"<a href='https://www.searchtechnologies.com/google-migration-guide' target='searchwindow'><img alt='Google Migration Guide' src=\"data:image/Png;base64,{Convert.ToBase64String(ImageToByteArray(bitmap))}\"></a>";
            // A custom image is used only when a path is given and the file exists; a missing file
            // silently keeps the default logo. The custom image is written without a link.
            if (!string.IsNullOrEmpty(customImagePath) && File.Exists(customImagePath))
            {
                var mimeType = "data:image/Png";
                var imageExt = Path.GetExtension(customImagePath);
                if ("jpg".Equals(imageExt, StringComparison.OrdinalIgnoreCase) || "jpeg".Equals(imageExt, StringComparison.OrdinalIgnoreCase))
                {
                    mimeType = "data:image/jpeg";
                }

                // The whole file is read into memory and embedded as base64, so the report grows
                // by roughly four thirds of the image size; the mime type starts as PNG.
                imageTag = $"<img src=\"{mimeType};base64,{Convert.ToBase64String(File.ReadAllBytes(customImagePath))}\">";
            }

            return imageTag;
        }

        /// <summary>
        /// Opens the content block.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="title">Title</param>
        /// <param name="anchrorName">Name of the anchor</param>
        public static void OpenContentBlock(this StreamWriter sw, string title, string anchrorName = "")
        {
            // Writes two nested divs: this outer one and the inner one from OpenContent.
            // CloseContentBlock closes both, so every OpenContentBlock needs exactly one matching
            // CloseContentBlock.
            sw.WriteLine("<div class=\"columnwrap\">");
            // The title is written raw, so markup in it is rendered; with the default anchor name
            // the heading gets an empty id and cannot be linked to.
            sw.WriteLine($"<h2 class=\"columnwrap\" id=\"{anchrorName}\">{title}</h2>");
            sw.OpenContent();
        }

        /// <summary>
        /// Opens the content.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        public static void OpenContent(this StreamWriter sw)
        {
            // Opens a single div; CloseContentBlock writes two closing tags, so a lone OpenContent
            // has to be balanced by the caller.
            sw.WriteLine("<div>");
        }

        /// <summary>
        /// Closes the content block.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        public static void CloseContentBlock(this StreamWriter sw)
        {
            sw.WriteLine("</div></div>");
        }

        /// <summary>
        /// Adds the toc page.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="userStatistics">User statistics</param>
        /// <param name="location">Location</param>
        /// <param name="dateString">Date as String</param>
        /// <param name="reportType">The type of report</param>
        public static void AddTocPage(this StreamWriter sw, System.Collections.Generic.List<mireza.Migration.Core.UserStatistics> userStatistics, string location, string dateString, ReportType reportType)
        {
            // The table of contents is itself a content block, closed by CloseContentBlock at the
            // end so both of its divs are balanced.
            sw.OpenContentBlock("Contents");

            sw.WriteLine("<table>");
            sw.WriteLine("<tr><td>");

            sw.WriteLine("<div class=\"columnwrap\">");

            sw.WriteLine("<ul>");

            // Links to an element with id Overview; the link resolves only if such an anchor is
            // written elsewhere in the report.
            sw.WriteLine("<li><a href='#Overview'>Basic Overview</a></li>");
            // Only full reports list per-user entries; for any other report type the list holds
            // just the overview link and userStatistics is never read.
            if (reportType == ReportType.Full)
            {
                foreach (var userInfo in userStatistics)
                {
                    // Anchor format is UserId with slashes replaced by dashes, followed by
                    // dateString. Example: UserId team/alice and dateString run1 give
                    // User-team-alice-run1; a null UserId gives User--run1 because string.Format
                    // writes null as empty.
                    var link = string.Format(CultureInfo.InvariantCulture, "User-{0}-{1}", userInfo.UserId?.Replace('/', '-'), dateString);
                    // Both the href fragment and the visible text are HTML-encoded; they are
                    // passed as format arguments, so braces inside them are not read as
                    // placeholders.
                    sw.WriteLine("<li>&nbsp;<a href='#{0}'>User: {1}</a></li>", WebUtility.HtmlEncode(link), WebUtility.HtmlEncode(userInfo.UserId));
                }
            }

            // Closes the list, div, cell, row and table opened above, in reverse order of opening.
            sw.WriteLine("</ul></div></td></tr></table>");
            sw.CloseContentBlock();
        }

        /// <summary>
        /// Adds the text.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="text">Text</param>
        public static void AddText(this StreamWriter sw, string text)
        {
            // text is passed as a format argument and is not encoded, so markup in it is rendered
            // and braces in it are not parsed as placeholders.
            sw.WriteLine("<p>{0}<p>", text);
        }

        /// <summary>
        /// Basic Title
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="text">Text</param>
        public static void AddBasicTitleRow(this StreamWriter sw, string text)
        {
            // A full-width title row on the fixedrow4 background; the text goes raw into an h2
            // through a format argument.
            sw.WriteLine("<tr class=\"fixedrow4\"><td style=\"column-span: all;\" class=\"AlignCenter\"><h2>{0}</h2></td></tr>", text);
        }

        /// <summary>
        /// Opens the table.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        public static void OpenTable(this StreamWriter sw)
        {
            // The left class gives the first cell of every row 30% of the table width through the
            // CSS written by AddHtmlHeader.
            sw.WriteLine("<table class=' left'>");
        }

        /// <summary>
        /// Closes the table.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        public static void CloseTable(this StreamWriter sw)
        {
            sw.WriteLine("</table>");
        }

        /// <summary>
        /// Adds the overview row first.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="name">Name</param>
        /// <param name="value">Value</param>
        public static void AddOverviewFirstRow(this StreamWriter sw, string name, string value)
        {
            // Name and value are inserted unencoded, so any markup in them is rendered and text
            // meant literally must be encoded by the caller.
            var text = $"<tr class=\"fixedrow3\"><td><b>{name}</b></td><td>{value}</td></tr>";
            sw.WriteLine(text);
        }

        /// <summary>
        /// Adds the overview row.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="name">Name</param>
        /// <param name="value">Value</param>
        public static void AddBasicOverviewRow(this StreamWriter sw, string name, string value)
        {
            // Produces exactly the same fixedrow3 row as AddOverviewFirstRow, with the name bolded
            // in the first cell.
            var text = $"<tr class=\"fixedrow3\"><td><b>{name}</b></td><td>{value}</td></tr>";
            sw.WriteLine(text);
        }

        /// <summary>
        /// Adds the statistic row success.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="name">Name</param>
        /// <param name="value">Value</param>
        public static void AddStatisticRowSuccess(this StreamWriter sw, string name, string value)
        {
            // Success rows use the neutral fixedrow4 background rather than a status colour.
            var text = $"<tr class=\"fixedrow4\"><td><b>{name}</b></td><td>{value}</td></tr>";
            sw.WriteLine(text);
        }

        /// <summary>
        /// Adds the statistic row failure.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="name">Name</param>
        /// <param name="value">Value</param>
        public static void AddStatisticRowFailure(this StreamWriter sw, string name, string value)
        {
            // The error class gives every cell of this row the red background defined in the
            // header CSS.
            var text = $"<tr class=\"error\"><td><b>{name}</b></td><td>{value}</td></tr>";
            sw.WriteLine(text);
        }

        /// <summary>
        /// Adds the header.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="domain">Domain</param>
        /// <param name="title">Assembly Title</param>
        public static void AddHeader(this StreamWriter sw, string domain, string title = "ZenroVo")
        {
            // Writes a top-level heading; neither title nor domain is encoded.
            var text = $"<h1>{title} - {domain}</h1>";
            sw.WriteLine(text);
        }

        /// <summary>
        /// Adds the footer.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="dateString">Date as string</param>
        public static void AddFooter(this StreamWriter sw, string dateString)
        {
            // The footer text is passed as a format argument, so braces in the version string or
            // dateString do not break the formatting.
            sw.WriteLine("<hr /><h4 class=\"AlignCenter\">{0}</h4>", $"Powered by {mireza.Common.VersionHelper.GetAppVersionString()} on {dateString}");
        }

        /// <summary>
        /// Adds the page break.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        public static void AddPageBreak(this StreamWriter sw)
        {
            sw.WriteLine("<hr />");
        }

        /// <summary>
        /// Opens the page with table.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="addFixedStyle">true if fixed style required</param>
        public static void OpenPageWidthTable(this StreamWriter sw, bool addFixedStyle = false)
        {
            // With a fixed table layout, column widths come from the first row instead of the cell
            // contents, so long values wrap rather than widening columns.
            sw.WriteLine(addFixedStyle ? "<table style=\"table-layout:fixed;\" class='columnwrap left'>" : "<table class='columnwrap left'>");
        }

        /// <summary>
        /// Adds the general user statistics headers.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        public static void AddGeneralUserStatisticsHeaders(this StreamWriter sw)
        {
            // Header cells only, with no surrounding tr; the six columns follow the same order as
            // the cells written by AddGeneralUserStatisticsRow.
            var text = "<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">User</th>" +
                       "<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">Status</th>" +
                       "<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">Exported</th>" +
                       "<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">Imported</th>" +
                       "<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">Export errors</th>" +
                       "<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">Import errors</th>";
            sw.WriteLine(text);
        }

        /// <summary>
        /// Adds the general user statistics row.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="stats">User Statistics</param>
        public static void AddGeneralUserStatisticsRow(this StreamWriter sw, mireza.Migration.Core.UserStatistics stats)
        {
            // Only UserId is encoded; Status and the four totals use their default string form.
            // Cell order is user, status, export successes, import successes, export failures,
            // import failures.
            var text = $"<tr bgcolor=\"#E8F0FF\"><td><b>{WebUtility.HtmlEncode(stats.UserId)}</b></td><td class=\"AlignRight\"><b>{stats.Status}</b></td><td class=\"AlignRight\"><b>{stats.TotalExportSuccess}</b></td>" +
                       $"<td class=\"AlignRight\"><b>{stats.TotalImportSuccess}</b></td><td class=\"AlignRight\"><b>{stats.TotalExportFailure}</b></td><td class=\"AlignRight\"><b>{stats.TotalImportFailure}</b></td></tr>";
            sw.WriteLine(text);
        }

        /// <summary>
        /// Adds the column header.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="title1">First Title</param>
        /// <param name="title2">Second Title</param>
        public static void AddColumnHeader(this StreamWriter sw, string title1, string title2)
        {
            // Bare th cells without a row element, meant to pair with the two-argument
            // AddColumnRow.
            var text = $"<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">{title1}</th>" + $"<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">{title2}</th>";
            sw.WriteLine(text);
        }

        /// <summary>
        /// Adds the column row.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="title1">First Title</param>
        /// <param name="title2">Second Title</param>
        public static void AddColumnRow(this StreamWriter sw, string title1, string title2)
        {
            // The first cell is bolded and the second right-aligned; neither value is encoded.
            var text = $"<tr bgcolor=\"#E8F0FF\"><td><b>{title1}</b></td>" + $"<td class=\"AlignRight\">{title2}</td></tr>";
            sw.WriteLine(text);
        }

        /// <summary>
        /// Adds the column header.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="title1">First Title</param>
        /// <param name="title2">Second Title</param>
        /// <param name="title3">Third Title</param>
        public static void AddColumnHeader(this StreamWriter sw, string title1, string title2, string title3)
        {
            // Three-column variant that pairs with the three-argument AddColumnRow.
            var text = $"<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">{title1}</th>" +
                       $"<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">{title2}</th>" +
                       $"<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">{title3}</th>";
            sw.WriteLine(text);
        }

        /// <summary>
        /// Adds the column row.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        /// <param name="title1">First Title</param>
        /// <param name="title2">Second Title</param>
        /// <param name="title3">Third Title</param>
        public static void AddColumnRow(this StreamWriter sw, string title1, string title2, string title3)
        {
            // Both value cells are right-aligned, matching how the counts in the other statistic
            // rows are laid out.
            var text = $"<tr bgcolor=\"#E8F0FF\"><td><b>{title1}</b></td>" +
                       $"<td class=\"AlignRight\">{title2}</td>" +
                       $"<td class=\"AlignRight\">{title3}</td></tr>";
            sw.WriteLine(text);
        }

        /// <summary>
        /// Adds the item result headers.
        /// </summary>
        /// <param name="sw">StreamWriter</param>
        public static void AddItemResultHeaders(this StreamWriter sw)
        {
            // Five header cells in the order AddItemResultOverviewRow writes its cells: status,
            // type, ID, details, reason.
            sw.WriteLine("<th bgcolor=\"#BED3ED\" class=\"AlignCenter\">Status</th><th bgcolor=\"#BED3ED\" class=\"AlignCenter\">Type</th><th bgcolor=\"#BED3ED\" class=\"AlignCenter\">ID</th><th bgcolor=\"#BED3ED\" class=\"AlignCenter\">Details</th><th bgcolor=\"#BED3ED\" class=\"AlignCenter\">Reason</th>");
        }

        /// <summary>
        /// Add item result row
        /// </summary>
        /// <param name="sw"> sw </param>
        /// <param name="stats"> stats </param>
        /// <param name="success"> success </param>
        public static void AddItemResultOverviewRow(this StreamWriter sw, mireza.Migration.Core.ItemResult stats, bool success = false)
        {
            // Works on a local copy of the id, so the trimming below does not alter the item.
            var id = stats.Id;
            // Removes a trailing dash plus user id. Example: Id msg42-alice with UserId alice
            // gives the suffix -alice of length 6, so the 11-character id is cut to its first 5
            // characters, msg42. With a null UserId the suffix is a lone dash. The comparison is
            // culture-sensitive.
            if (id.EndsWith("-" + stats.UserId, StringComparison.CurrentCulture))
            {
                id = id.Substring(0, id.Length - ("-" + stats.UserId).Length);
            }

            // success sets both the label and the row colour and defaults to false, so a call
            // without it writes a Failed row. DetailedType is encoded and a null type leaves its
            // cell empty. ID, Details and Reason go through StringUtil.StripHtmlAgility only when
            // they contain an angle bracket; otherwise they are written unchanged and unencoded.
            var text = $"<tr style=\"width:100%;\" bgcolor=\"{(success ? "#E8F0FF" : "#ffdddd")}\"><td>{(success ? "Success" : "Failed")}</td><td>{WebUtility.HtmlEncode(stats.DetailedType?.ToString())}</td>" +
                       $"<td>{(id.IndexOfAny(testFor) != -1 ? mireza.Common.StringUtil.StripHtmlAgility(id) : id)}</td>" +
                       $"<td>{(stats.Details.IndexOfAny(testFor) != -1 ? mireza.Common.StringUtil.StripHtmlAgility(stats.Details) : stats.Details)}</td>" +
                       $"<td>{(stats.Reason.IndexOfAny(testFor) != -1 ? mireza.Common.StringUtil.StripHtmlAgility(stats.Reason) : stats.Reason)}</td></tr>";

            sw.WriteLine(text);
        }
    }
}
