// Stand-in for sha1.exe, the SHA-1 tool that WaadMaker runs: hashes each file of the working directory that matches PATTERN.
using System;
using System.IO;
using System.Security.Cryptography;

static class Sha1 {
    static int Main(string[] args) {
        string[] files = Directory.GetFiles(".", args[0]);
        if (files.Length == 0) {
            Console.Error.WriteLine("sha1: no file matches " + args[0]);
            return 1;
        }
        using (SHA1 sha = SHA1.Create())
            foreach (string file in files)
                Console.WriteLine(BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLower()
                    + "  " + Path.GetFileName(file));
        return 0;
    }
}
