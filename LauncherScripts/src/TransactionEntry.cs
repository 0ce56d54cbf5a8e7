/// <summary>
/// Serializable data holder with session_id, date, pack_usd and credits fields, fillable by JSON
/// deserialization.
/// </summary>
[System.Serializable]
public class TransactionEntry
{
    public string session_id;
    public string date;
    public int pack_usd;
    public int credits;
}
