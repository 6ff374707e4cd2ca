/*
 * Holds the outcome of saving one file: the dossier it targeted, whether the save succeeded, the
 * file name, an error text and a party id.
 */
using System;

namespace BelreLor
{
    public class SaveResult
    {
        public Welrero.CommunicationCentre.Foundation.Presentation.WpfControls.DossierDetail DossierDetail
        {
            get;
            set;
        }

        public bool SaveSuceeded
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public string SaveError
        {
            get;
            set;
        }

        public Guid PartyId
        {
            get;
            set;
        }
    }
}
