// Stand-in for the SecureDrive service: proofs of integrity for declared operations and download
// tokens, and the robohash image.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace SecureDriveServer;

public static class Proofs
{
    /// <summary>
    /// One path per key, leaf first and root last: a height-0 leaf for the key and a height-1 root
    /// whose label is the basis. All paths end in the same root node, so the client's
    /// SkipList.Clone/Merge joins them (the leaves differ, the merged leaf hangs right of the root).
    /// </summary>
    public static object Build(string operation, string pathname, string basis, IDictionary<string, string> keyHashes) => new
    {
        pathname,
        operation,
        expected_basis = basis,
        proofpaths = keyHashes.ToDictionary(k => k.Key, k => new[]
        {
            Node(k.Key, k.Value, Store.Sha256Hex(k.Key + k.Value), 0),
            Node("", basis, basis, 1)
        })
    };

    static object Node(string pathname, string filehash, string label, int height) =>
        new { pathname, filehash, label, height, isplateau = false, proxy = (object)null, proxy_side = (string)null };

    /// <summary>A 40x40 PNG: a mirrored 5x5 pattern and a colour taken from SHA-256 of the hash text.</summary>
    public static byte[] Robohash(string hash)
    {
        byte[] h = SHA256.HashData(Encoding.UTF8.GetBytes(hash ?? ""));
        const int cell = 8, size = 5 * cell;
        var raw = new MemoryStream();
        for (int y = 0; y < size; y++)
        {
            raw.WriteByte(0); // filter: none
            for (int x = 0; x < size; x++)
            {
                int cx = x / cell, cy = y / cell, col = cx < 3 ? cx : 4 - cx;
                bool on = (h[3 + cy * 3 + col] & 1) == 1;
                raw.Write(on ? [h[0], h[1], h[2]] : [240, 240, 240]);
            }
        }
        var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) raw.WriteTo(z);

        var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        var ihdr = new byte[13];
        BE(ihdr, 0, size); BE(ihdr, 4, size);
        ihdr[8] = 8; ihdr[9] = 2; // 8-bit RGB
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static void BE(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
    static void BE(byte[] b, int at, int v) => BE(b, at, (uint)v);

    static void Chunk(Stream s, string type, byte[] data)
    {
        var head = new byte[8];
        BE(head, 0, data.Length);
        Encoding.ASCII.GetBytes(type).CopyTo(head, 4);
        s.Write(head);
        s.Write(data);
        uint crc = 0xFFFFFFFF;
        foreach (byte b in head.Skip(4).Concat(data))
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        var tail = new byte[4];
        BE(tail, 0, ~crc);
        s.Write(tail);
    }
}
