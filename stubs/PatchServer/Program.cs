// Stand-in for the patch server and the report server.
//   build <source folder> <server folder> <Name> <Version> [top folders...]
//       publishes the files under the source folder as that patch: one zip a file, the signed
//       manifest zip and its entry in Patches.xml.
//   serve <server folder> <port>
//       serves the folder on 127.0.0.1 (GET and HEAD) and takes reports by POST /report.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace PatchServer
{
    /// <summary>
    /// Main picks a mode from its first argument: build writes a patch into the server folder, and
    /// serve answers HTTP requests from that folder in a loop with no exit. Build zips each file
    /// under the chosen roots separately, in ordinal path order, and records in the manifest its
    /// backslash path, UTC write time, size, CRC-32 of the raw bytes, and the zip's size and MD5.
    /// It then zips the manifest, signs that zip with SHA-256 using private-key.xml from the
    /// program's base folder, and replaces any Patch entry of the same name in Patches.xml. Serve
    /// handles one request at a time and closes each response even when handling throws. POST
    /// /report goes to Report, which keeps only crash, error, log and betafeedback reports and
    /// stores each in a folder numbered one past the existing count; any other path is read from
    /// the server folder with empty and .. segments dropped.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length >= 4 && args[0] == "build")
            {
                Build(args[1], args[2], args[3], args[4], args.Skip(5).ToArray());
                return 0;
            }
            if (args.Length == 3 && args[0] == "serve")
            {
                Serve(args[1], int.Parse(args[2]));
                return 0;
            }
            Console.Error.WriteLine("usage: PatchServer.exe build <source> <server> <Name> <Version> [top folders...]\n       PatchServer.exe serve <server> <port>");
            return 1;
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        private static void ZipOne(string zipPath, string entryName, byte[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipPath)))
            {
                zip.PutNextEntry(new ZipEntry(entryName) { DateTime = DateTime.Now, Size = data.Length });
                zip.Write(data, 0, data.Length);
                zip.CloseEntry();
            }
        }

        public static void Build(string source, string server, string name, string version, string[] tops)
        {
            string patch = name + version;
            XElement manifest = new XElement("Manifest", new XAttribute("Name", name), new XAttribute("Version", version));
            IEnumerable<string> roots = tops.Length == 0 ? new[] { source } : tops.Select(t => Path.Combine(source, t)).Where(Directory.Exists);
            foreach (string file in roots.SelectMany(r => Directory.GetFiles(r, "*", SearchOption.AllDirectories)).OrderBy(f => f, StringComparer.Ordinal))
            {
                string relative = file.Substring(source.TrimEnd('/').Length + 1);
                byte[] data = File.ReadAllBytes(file);
                string zipPath = Path.Combine(server, patch, relative + ".zip");
                ZipOne(zipPath, Path.GetFileName(file), data);
                Crc32 crc = new Crc32();
                crc.Update(data);
                byte[] zipBytes = File.ReadAllBytes(zipPath);
                manifest.Add(new XElement("File",
                    new XAttribute("Filename", relative.Replace('/', '\\')),
                    new XAttribute("Timestamp", File.GetLastWriteTimeUtc(file).ToString("o")),
                    new XAttribute("Size", data.Length),
                    new XAttribute("CRC", crc.Value.ToString("X8")),
                    new XAttribute("DownloadSize", zipBytes.Length),
                    new XAttribute("MD5", Hex(MD5.Create().ComputeHash(zipBytes)))));
            }
            string manifestZip = Path.Combine(server, patch + ".xml.zip");
            ZipOne(manifestZip, patch + ".xml", Encoding.UTF8.GetBytes(manifest.ToString()));
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "private-key.xml")));
                File.WriteAllBytes(manifestZip + ".sig", rsa.SignData(File.ReadAllBytes(manifestZip), "SHA256"));
            }
            string versionFile = Path.Combine(server, "Patches.xml");
            XElement patches = File.Exists(versionFile) ? XElement.Load(versionFile) : new XElement("Patches");
            patches.Elements("Patch").Where(p => (string)p.Attribute("Name") == name).Remove();
            patches.Add(new XElement("Patch", new XAttribute("Name", name), new XAttribute("Version", version)));
            patches.Save(versionFile);
            Console.WriteLine("published " + patch + ": " + manifest.Elements("File").Count() + " files");
        }

        public static void Serve(string server, int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("serving " + Path.GetFullPath(server) + " on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(server, context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void Answer(HttpListenerResponse response, int status, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private static void Handle(string server, HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            Console.WriteLine(request.HttpMethod + " " + request.RawUrl);
            if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/report")
            {
                Report(server, context);
                return;
            }
            // Segments are joined again without empty ones, so "a//b" and "a\b" name "a/b".
            string[] segments = Uri.UnescapeDataString(request.Url.AbsolutePath).Split('/', '\\').Where(s => s.Length > 0 && s != "..").ToArray();
            string path = Path.Combine(new[] { server }.Concat(segments).ToArray());
            if (!File.Exists(path))
            {
                Answer(context.Response, 404, "not found");
                return;
            }
            byte[] data = File.ReadAllBytes(path);
            context.Response.ContentLength64 = data.Length;
            if (request.HttpMethod != "HEAD")
                context.Response.OutputStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// A multipart report: its fields go to fields.txt and its files beside it, under
        /// reports/&lt;number&gt;.
        /// </summary>
        private static void Report(string server, HttpListenerContext context)
        {
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string boundary = "--" + context.Request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
            Encoding latin1 = Encoding.GetEncoding(28591);
            string text = latin1.GetString(body);
            Dictionary<string, string> fields = new Dictionary<string, string>();
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None).Skip(1))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0)
                    continue;
                string headers = part.Substring(0, headerEnd);
                string content = part.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n"))
                    content = content.Substring(0, content.Length - 2);
                string name = Attribute(headers, "name");
                string fileName = Attribute(headers, "filename");
                if (fileName != null)
                    files[Path.GetFileName(fileName)] = latin1.GetBytes(content);
                else if (name != null)
                    fields[name] = Encoding.UTF8.GetString(latin1.GetBytes(content));
            }
            string type;
            fields.TryGetValue("type", out type);
            if (!new[] { "crash", "error", "log", "betafeedback" }.Contains(type))
            {
                Answer(context.Response, 200, "Report type '" + type + "' is not accepted by this server.");
                return;
            }
            string reports = Path.Combine(server, "reports");
            Directory.CreateDirectory(reports);
            int number = Directory.GetDirectories(reports).Length + 1;
            string folder = Path.Combine(reports, number.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "fields.txt"), fields.Select(f => f.Key + "=" + f.Value));
            foreach (KeyValuePair<string, byte[]> file in files)
                File.WriteAllBytes(Path.Combine(folder, file.Key), file.Value);
            Answer(context.Response, 200, "Success " + number);
        }

        private static string Attribute(string headers, string name)
        {
            string key = " " + name + "=\"";
            int start = headers.IndexOf(key, StringComparison.OrdinalIgnoreCase);
            if (start < 0)
                return null;
            start += key.Length;
            return headers.Substring(start, headers.IndexOf('"', start) - start);
        }
    }
}
