namespace SecureDrive.MimeTypeMap
{
    /// <summary>
    /// MIME type of a file extension given with its leading dot (".pdf"), from Android's own map;
    /// an unknown extension gives "application/octet-stream".
    /// </summary>
    public static class MimeTypeMap
    {
        public static string GetMimeType(string extension)
        {
            var type = global::Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.TrimStart('.').ToLowerInvariant());
            return type ?? "application/octet-stream";
        }
    }
}
