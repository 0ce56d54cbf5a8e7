/// <summary>
/// Serializable wrapper pairing a success flag with an array of TransactionEntry records.
/// </summary>
[System.Serializable]
public class TransactionResponse
{
    public bool success;
    public TransactionEntry[] transactions;
}
