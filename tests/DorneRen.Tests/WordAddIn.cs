using System;
using System.IO;
using BelreLor;
using DorneRen;
using OfficeStandIn;
using Xunit;

namespace DorneRen.Tests
{
    /// <summary>
    /// Word with the DorneRen add-in loaded as Office loads it, through the Office stand-in: the
    /// add-in started from its assembly, its ribbon markup asked for (which calls OnLoad). The
    /// settings the add-ins share (ManageCommonSettings, under the application-data folder) are
    /// kept in a folder of each test's own.
    /// </summary>
    public sealed class WordAddIn : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "DorneRen.Tests." + Guid.NewGuid().ToString("N"));

        public WordAddIn()
        {
            Directory.CreateDirectory(this.folder);
            // Mono takes the application-data folder from XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.folder);
            DorneRen.Properties.Settings.Default.Reload();
            this.Word = new WordApplication();
            this.CommonSettings = new ManageCommonSettings();
        }

        public WordApplication Word { get; private set; }

        public ManageCommonSettings CommonSettings { get; private set; }

        public AddInHost Host { get; private set; }

        public ThisAddIn AddIn { get; private set; }

        public Ribbon Ribbon
        {
            get { return this.AddIn.ActiveRibbon; }
        }

        public string Markup { get; private set; }

        // Opens the document (a file or a web address) or, without one, a new unsaved document, and
        // loads the add-in with its ribbon.
        public WordAddIn Start(string document = null)
        {
            if (document != null)
            {
                this.Word.Documents.Open(document);
            }
            else
            {
                object missing = Type.Missing;
                this.Word.Documents.Add(ref missing, ref missing, ref missing, ref missing);
            }
            this.Host = new AddInHost(this.Word);
            this.AddIn = (ThisAddIn)this.Host.Start(typeof(ThisAddIn).Assembly);
            this.Markup = this.Host.GetCustomUI("Microsoft.Word.Document");
            return this;
        }

        public object Call(string controlId, string callback)
        {
            return this.Host.Call(controlId, callback);
        }

        public string File(string name, params string[] lines)
        {
            string path = Path.Combine(this.folder, name);
            System.IO.File.WriteAllLines(path, lines);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(this.folder, true);
        }
    }

    // The tests share the add-in's settings and the environment, so they run one after another.
    [CollectionDefinition("Word", DisableParallelization = true)]
    public class WordCollection
    {
    }
}
