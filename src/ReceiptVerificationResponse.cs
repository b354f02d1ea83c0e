/*
 * Builds the check string for a receipt verification reply: receiptId, valid, guid and deviceId
 * joined by commas, with sandbox added only when true.
 */
using System.Linq;
using System.Text;

public class ReceiptVerificationResponse : ValidatingMessage
{
	public string guid;
    public bool valid;
    public string deviceId;
    public string receiptId;
    public bool sandbox;

	public ReceiptVerificationResponse ()
	{
	}

    public static StringBuilder sb = new StringBuilder();
    public override string GetHashMessage()
    {
        // The builder is static and shared by every instance, so clearing it first keeps text from
        // earlier calls out of the result.
        sb.Length = 0;

        sb.Append(receiptId);
        sb.Append(",");
        sb.Append(valid);
        sb.Append(",");
        sb.Append(guid);
        sb.Append(",");
        sb.Append(deviceId);
        if (sandbox)
        {
            sb.Append(sandbox);
        }

        return sb.ToString();
    }
}
