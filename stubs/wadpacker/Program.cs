// Stand-in for wadpacker.exe, the WAD packer that WaadMaker copies from ToOutDir into the output folder and runs there:
// packs TITLE.CERT, TITLE.TIK, TITLE.TMD and the TMD's 0000<index>.APP files into title.wad, with the user's common-key.bin.
using System;
using System.IO;
using System.Security.Cryptography;

static class WadPacker {
    static int Main() {
        foreach (string name in new[] { "TITLE.TMD", "TITLE.TIK", "TITLE.CERT", "common-key.bin" })
            if (!File.Exists(name))
                return Fail(name);
        byte[] tmd = File.ReadAllBytes("TITLE.TMD"), ticket = File.ReadAllBytes("TITLE.TIK"), cert = File.ReadAllBytes("TITLE.CERT");

        // The title key: decrypted with the common key, IV the title id
        byte[] iv = new byte[16];
        Array.Copy(ticket, 0x1DC, iv, 0, 8);
        byte[] titleKey = Crypt(File.ReadAllBytes("common-key.bin"), iv, ticket, 0x1BF, 16, false);

        MemoryStream data = new MemoryStream();
        int count = tmd[0x1DE] << 8 | tmd[0x1DF];
        for (int i = 0; i < count; i++) {
            int pos = 0x1E4 + i * 36;
            string file = "0000" + (tmd[pos + 4] << 8 | tmd[pos + 5]).ToString("x4") + ".APP";
            if (!File.Exists(file))
                return Fail(file);
            byte[] content = File.ReadAllBytes(file);
            Array.Resize(ref content, (content.Length + 15) / 16 * 16);
            iv = new byte[16];
            Array.Copy(tmd, pos + 4, iv, 0, 2);
            Append(data, Crypt(titleKey, iv, content, 0, content.Length, true));
            Console.WriteLine("Packed " + file + " (" + content.Length + " bytes)");
        }

        MemoryStream wad = new MemoryStream();
        foreach (uint field in new uint[] { 0x20, 0x49730000, (uint)cert.Length, 0, (uint)ticket.Length, (uint)tmd.Length, (uint)data.Length, 0 })
            wad.Write(new[] { (byte)(field >> 24), (byte)(field >> 16), (byte)(field >> 8), (byte)field }, 0, 4);
        foreach (byte[] part in new[] { cert, ticket, tmd, data.ToArray() })
            Append(wad, part);
        File.WriteAllBytes("title.wad", wad.ToArray());
        Console.WriteLine("Created title.wad (" + wad.Length + " bytes)");
        return 0;
    }

    static int Fail(string name) {
        Console.Error.WriteLine("wadpacker: " + name + " is missing, no title.wad made");
        return 1;
    }

    // Writes part at the next 64-byte boundary of stream, zero-filling up to it
    static void Append(MemoryStream stream, byte[] part) {
        stream.SetLength((stream.Length + 63) / 64 * 64);
        stream.Position = stream.Length;
        stream.Write(part, 0, part.Length);
    }

    // AES-128-CBC without padding
    static byte[] Crypt(byte[] key, byte[] iv, byte[] input, int offset, int count, bool encrypt) {
        using (Aes aes = Aes.Create()) {
            aes.Padding = PaddingMode.None;
            ICryptoTransform transform = encrypt ? aes.CreateEncryptor(key, iv) : aes.CreateDecryptor(key, iv);
            return transform.TransformFinalBlock(input, offset, count);
        }
    }
}
