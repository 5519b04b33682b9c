// Stand-in for the central server's files storage: attachments, recordings, avatars and logs
// packages are kept as files under one folder (a temp folder unless storage_path is set).
namespace CentralServer;

public class FilesStore(string root)
{
    private static readonly byte[][] ImageSignatures =
    [
        [0x89, 0x50, 0x4E, 0x47], [0xFF, 0xD8, 0xFF], "GIF8"u8.ToArray(), "BM"u8.ToArray(), "RIFF"u8.ToArray(),
    ];

    public string Root { get; } = root;

    public async Task Save(Stream content, params string?[] path)
    {
        var file = PathOf(path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        await using var output = File.Create(file);
        await content.CopyToAsync(output);
    }

    public bool Exists(params string?[] path) => File.Exists(PathOf(path));

    public IResult Download(params string?[] path) =>
        Exists(path) ? Results.File(PathOf(path), "application/octet-stream") : Results.NotFound();

    public void Copy(string?[] from, string?[] to)
    {
        var target = PathOf(to);
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        File.Copy(PathOf(from), target, overwrite: true);
    }

    public bool IsImage(params string?[] path)
    {
        var head = new byte[4];
        using (var file = File.OpenRead(PathOf(path)))
            file.ReadAtLeast(head, head.Length, throwOnEndOfStream: false);
        return ImageSignatures.Any(signature => head.AsSpan().StartsWith(signature));
    }

    /// <summary>
    /// Every segment is reduced to letters, digits, '-', '_' and '.', so no id can leave the root.
    /// </summary>
    public string PathOf(params string?[] path) =>
        Path.Combine([Root, .. path.Select(segment =>
        {
            var safe = new string((segment ?? "").Select(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_' or '.' ? c : '_').ToArray());
            return safe.Trim('.') is "" ? "_" + safe : safe;
        })]);
}
