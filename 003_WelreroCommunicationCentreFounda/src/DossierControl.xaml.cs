/*
 * Holds a dossier's name, two Guid identifiers and two path strings in DossierDetails, whose
 * properties can all be reassigned after construction. DossierArgs carries an old and a new
 * DossierDetails as event data. Its getters are read-only, but the objects it refers to stay
 * mutable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Welrero.CommunicationCentre.Foundation.Presentation.WpfControls
{
    public class DossierDetails
    {
        private string _name;
        private Guid _dossierId;
        private Guid _documentLibraryId;
        private string _path;
        private string _dossierPath;

        /// <summary>
        /// Stores each argument unchanged with no checks, so the strings may be null and the Guids
        /// may be Guid.Empty.
        /// </summary>
        public DossierDetails(string name, Guid dossierId, Guid documentLibraryId, string path, string dossierPath)
        {
            _name = name;
            _dossierId = dossierId;
            _documentLibraryId = documentLibraryId;
            _path = path;
            _dossierPath = dossierPath;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        
        public Guid DossierId
        {
            get { return _dossierId; }
            set { _dossierId = value; }
        }

        public Guid DocumentLibraryId
        {
            get { return _documentLibraryId; }
            set { _documentLibraryId = value; }
        }
        
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string DossierPath
        {
            get { return _dossierPath; }
            set { _dossierPath = value; }
        }
    }

    public class DossierArgs : EventArgs
    {
        private DossierDetails _newDossierDetails;
        private DossierDetails _oldDossierDetails;

        /// <summary>
        /// Takes the old value first, then the new one. It keeps both references as passed, so
        /// either may be null and later edits to those objects show through here.
        /// </summary>
        public DossierArgs(DossierDetails oldValue, DossierDetails newValue)
        {
            _oldDossierDetails = oldValue;
            _newDossierDetails = newValue;
        }
        
        public DossierDetails NewDossierDetails
        {
            get { return _newDossierDetails; }
        }

        public DossierDetails OldDossierDetails
        {
            get { return _oldDossierDetails; }
        }
    }
}
