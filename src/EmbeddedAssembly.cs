/*
 * Loads assemblies packed as manifest resources of the running assembly and keeps them in a static
 * map keyed by full name, so an assembly-resolve handler can hand them back later. Load first
 * tries to load straight from the resource bytes. If that throws, it writes the bytes to the temp
 * folder and loads from that file, reusing an existing file when its SHA-1 hash matches. Get only
 * reads the map, so Load must run before any lookup can succeed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;


public class EmbeddedAssembly
{

    /// <summary>
    /// Created by the first Load call and null until then; Get treats null the same as empty.
    /// </summary>
    static Dictionary<string, Assembly> dic = null;

    public static void Load(string embeddedResource, string fileName)
    {
        if (dic == null)
        {
            dic = new Dictionary<string, Assembly>();
        }

        byte[] buffer = null;
        Assembly asm = null;
        Assembly curAsm = Assembly.GetExecutingAssembly();

        using (Stream stm = curAsm.GetManifestResourceStream(embeddedResource))
        {
            if (stm == null)
            {
                throw new Exception(embeddedResource + " is not found in Embedded Resources.");
            }

            buffer = new byte[(int)stm.Length];
            stm.Read(buffer, 0, (int)stm.Length);

            try
            {
                // Any failure in this block, including Add throwing on a full name already in the
                // map, falls through to the temp-file route below.
                asm = Assembly.Load(buffer);
                dic.Add(asm.FullName, asm);
                return;
            }
            catch
            {
                
            }
        }

        bool fileOk = false;
        string tempFile = "";

        using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
        {
            // Hex digest with the dashes removed, so bytes 0A 1B give "0A1B"; it is compared as a
            // plain string with the temp file's digest.
            string fileHash = BitConverter.ToString(sha1.ComputeHash(buffer)).Replace("-", string.Empty);

            tempFile = Path.GetTempPath() + fileName;

            if (File.Exists(tempFile))
            {

                byte[] tempFileBytes = File.ReadAllBytes(tempFile);

                string tempFileHash = BitConverter.ToString(sha1.ComputeHash(tempFileBytes)).Replace("-", string.Empty);

                if (fileHash == tempFileHash)
                {
                    fileOk = true;
                }
                else
                {
                    fileOk = false;
                }
            }
            else
            {
                fileOk = false;
            }
        }

        // The temp file is rewritten only when it is missing or its content differs, so an
        // unchanged copy from an earlier run is loaded as it is.
        if (!fileOk)
        {
            System.IO.File.WriteAllBytes(tempFile, buffer);
        }

        asm = Assembly.LoadFile(tempFile);

        dic.Add(asm.FullName, asm);

    }

    public static Assembly Get(string assemblyFullName)
    {
        // A null return tells the AssemblyResolve event that this handler cannot supply the
        // requested assembly.
        if (dic == null || dic.Count == 0)
        {
            return null;
        }
        if (dic.ContainsKey(assemblyFullName))
        {
            return dic[assemblyFullName];
        }
        else
        {
            return null;
        }
    }

}
