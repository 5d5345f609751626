/// <summary>
/// The kind of a campaign; set on the campaign's data in the editor.
/// </summary>
public enum CampaignType
{
}
