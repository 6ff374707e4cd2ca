/// <summary>
/// Structure to save the result for a merge operation
///
/// The structure has the following variables:
/// - RecordIndex --> the index of a mail in the mailbox
/// - DossierId --> the generated dossier id for the archived email
/// - Result --> the result of the merge operation
/// </summary>
public struct MergeResult
{
	private int _recordIndex;
	private string _sourceFileName;
	private string _targetFileName;
    private string _dossierId;
	private string _result;

    public MergeResult(int recordIndex, string sourceFileName, string targetFileName, string dossierId) : this(recordIndex, sourceFileName, targetFileName, dossierId, null)
    {
    }

    public MergeResult(int recordIndex, string sourceFileName, string targetFileName, string dossierId, string result)
    {
        this._recordIndex = recordIndex;
        this._sourceFileName = sourceFileName;
        this._targetFileName = targetFileName;
        this._dossierId = dossierId;
        this._result = result;
    }

    public int RecordIndex
    {
        get
        {
            return this._recordIndex;
        }
        set
        {
            this._recordIndex = value;
        }
    }

    public string SourceFileName
    {
        get
        {
            return this._sourceFileName;
        }
        set
        {
            this._sourceFileName = value;
        }
    }

    public string TargetFileName
    {
        get
        {
            return this._targetFileName;
        }
        set
        {
            this._targetFileName = value;
        }
    }

    public string DossierId
    {
        get
        {
            return this._dossierId;
        }
        set
        {
            this._dossierId = value;
        }
    }

    public string Result
    {
        get
        {
            return this._result;
        }
        set
        {
            this._result = value;
        }
    }
}
