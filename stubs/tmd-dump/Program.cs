// Stand-in for tmd-dump.exe, the Wii TMD dumper that WaadMaker runs: prints the content records of the TMD file it is given.
using System;
using System.IO;

static class TmdDump {
    static int Main(string[] args) {
        byte[] tmd = File.ReadAllBytes(args[0]);
        int count = tmd.Length < 0x1E0 ? -1 : tmd[0x1DE] << 8 | tmd[0x1DF];
        if (count < 0 || tmd.Length < 0x1E4 + count * 36) {
            Console.Error.WriteLine("tmd-dump: " + args[0] + " is too short for its content records");
            return 1;
        }
        for (int i = 0; i < count; i++) {
            int p = 0x1E4 + i * 36;
            Console.WriteLine("cid {0:x8}  index {1:x4}  type {2:x4}  size {3:x8}  sha1 {4}",
                Read(tmd, p, 4), Read(tmd, p + 4, 2), Read(tmd, p + 6, 2), Read(tmd, p + 8, 8),
                BitConverter.ToString(tmd, p + 16, 20).Replace("-", "").ToLower());
        }
        return 0;
    }

    // A big-endian unsigned number of size bytes at pos
    static ulong Read(byte[] data, int pos, int size) {
        ulong value = 0;
        for (int i = 0; i < size; i++)
            value = value << 8 | data[pos + i];
        return value;
    }
}
