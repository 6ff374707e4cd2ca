/*
 * The Word add-in that Office (the VSTO runtime) starts: it takes the Word application as its host
 * item, hands Office the Ribbon as the add-in's ribbon and keeps that instance as ActiveRibbon,
 * which the ribbon's own actions reach through Globals.ThisAddIn. ApplyTemplateSettings applies the
 * template settings of a document library to a document.
 */
using System;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Word = Microsoft.Office.Interop.Word;

namespace DorneRen
{
    [StartupObject(0)]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {
        internal Word.Application Application;

        public ThisAddIn(Microsoft.Office.Tools.Factory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
        }

        /// <summary>
        /// The ribbon Office was given; the ribbon's actions read its portal state through this.
        /// </summary>
        public Ribbon ActiveRibbon { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Word.Application>(typeof(Word.Application), "Application");
            Globals.ThisAddIn = this;
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            this.ActiveRibbon = new Ribbon();
            return this.ActiveRibbon;
        }

        /// <summary>
        /// Applies the template settings of the document library at the path (margins, body
        /// template, header and footer) to the document, from the portal the ribbon works with.
        /// </summary>
        public void ApplyTemplateSettings(Word.Document document, string documentLibraryPath)
        {
            BelreLor.LoadTemplateSettings loadTemplateSettings = new BelreLor.LoadTemplateSettings(document, documentLibraryPath, true, true);
            loadTemplateSettings.SiteCollectionUrl = this.ActiveRibbon.SiteCollectionUrl;
            loadTemplateSettings.ShowDialog();
        }
    }

    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
