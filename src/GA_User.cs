/*
 * Collects optional user and device attributes into a Hashtable keyed by server field names and
 * hands it to GA_Queue as a GA_User item. Each public NewUser overload only forwards to
 * CreateNewUser, filling the parameters it does not take with null. CreateNewUser then adds one
 * entry per supplied value, skipping nulls, an Unknown gender and a zero birth year, and drops the
 * event with a warning when nothing remains.
 */
using System.Xml.Serialization;
using System.Collections;

/// <summary>
/// User created event handler
/// </summary>
public class GA_User
{
    /// <summary>
    /// Creates a new user
    /// </summary>
    /// <param name="gender">Gender</param>
    /// <param name="birth_year">Birthyear</param>
    /// <param name="friend_count">Number of friends</param>
    public void NewUser(Gender gender, int? birth_year, int? friend_count)
    {
        // Passes null for all fifteen string parameters from ios_id through android_adID, so only
        // gender, birth year and friend count can reach the table.
        this.CreateNewUser(gender, birth_year, friend_count, null, null, null, null, null, null, null, null, null,
                           null, null, null, null, null, null);
    }

    /// <summary>
    /// Creates a new user
    /// </summary>
    /// <param name="gender">Gender</param>
    /// <param name="birth_year">Birthyear</param>
    /// <param name="friend_count">Number of friends</param>
    /// <param name="ios_id">IDFA (ios identifier for advertisers)</param>
    /// <param name="android_id">Android ID</param>
    /// <param name="platform">Platform (ios/android)</param>
    /// <param name="device">Device</param>
    /// <param name="os">OS</param>
    /// <param name="osVersion">OS version</param>
    /// <param name="sdk">SDK</param>
    /// <param name="android_adID">Google Advertising ID</param>
    public void NewUser(Gender gender, int? birth_year, int? friend_count, string ios_id, string android_id,
                        string platform, string device, string os, string osVersion, string sdk, string android_adID)
    {
        // The seven nulls fill installPublisher through facebookID, and android_adID goes in the
        // last slot; all of these are strings, so a shifted position would still compile but put
        // the value under the wrong field.
        this.CreateNewUser(gender, birth_year, friend_count, ios_id, android_id, platform, device, os, osVersion, sdk,

                           null, null, null, null, null, null, null, android_adID);
    }

    /// <summary>
    /// Creates a new user
    /// </summary>
    /// <param name="gender">Gender</param>
    /// <param name="birth_year">Birthyear</param>
    /// <param name="friend_count">Number of friends</param>
    /// <param name="ios_id">IDFA (ios identifier for advertisers)</param>
    /// <param name="android_id">Android ID</param>
    /// <param name="platform">Platform (ios/android)</param>
    /// <param name="device">Device</param>
    /// <param name="os">OS</param>
    /// <param name="osVersion">OS version</param>
    /// <param name="sdk">SDK</param>
    /// <param name="installPublisher">The name of the campaign's publisher or traffic source</param>
    /// <param name="installSite">The site the ad appeared on</param>
    /// <param name="installCampaign">Campaign</param>
    /// <param name="installAdgroup">Adgroup</param>
    /// <param name="installAd">Ad</param>
    /// <param name="installKeyword">Keyword</param>
    /// <param name="android_adID">Google Advertising ID</param>
    public void NewUser(Gender gender, int? birth_year, int? friend_count, string ios_id, string android_id,
                        string platform, string device, string os, string osVersion, string sdk, string installPublisher,
                        string installSite, string installCampaign, string installAdgroup, string installAd, string installKeyword,
                        string facebookID, string android_adID)
    {
        // Forwards every argument unchanged; among the public overloads this is the only one that
        // can send install attribution data or a facebookID.
        this.CreateNewUser(gender, birth_year, friend_count, ios_id, android_id, platform, device, os, osVersion, sdk,
                           installPublisher, installSite, installCampaign, installAdgroup, installAd, installKeyword, facebookID, android_adID);
    }

    /// <summary>
    /// Builds the payload for all overloads: each value that is present is added under the key that
    /// GA_ServerFieldTypes.Fields gives for its field type, and the finished table is queued only
    /// if it holds at least one entry.
    /// </summary>
    private void CreateNewUser(Gender gender, int? birth_year, int? friend_count, string ios_id, string android_id,
                               string platform, string device, string os, string osVersion, string sdk, string installPublisher,
                               string installSite, string installCampaign, string installAdgroup, string installAd, string installKeyword,
                               string facebookID, string android_adID)
    {
        // Hashtable.Add throws on a repeated key, so each field type is added at most once in the
        // steps below.
        Hashtable designObject = new Hashtable();

        // Gender.Unknown matches no case and adds no gender entry; Male and Female are stored as
        // the chars 'M' and 'F', not as strings.
        switch (gender)
        {
            case Gender.Male:
                designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Gender], 'M');
                break;
            case Gender.Female:
                designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Gender], 'F');
                break;
        }

        // A birth year of 0 is treated as absent, like null: 0 is skipped, while 1990 is stored as
        // the string "1990".
        if (birth_year != null && birth_year.Value != 0)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Birth_year], birth_year.ToString());

        // Unlike birth year, a friend count of 0 is sent, as "0"; only null is skipped.
        if (friend_count != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Friend_Count],
                             friend_count.ToString());

        // String fields here and below are skipped only when null; an empty string is still added
        // and sent.
        if (ios_id != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Ios_id], ios_id);

        if (android_id != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Android_id], android_id);

        if (platform != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Platform], platform);

        if (device != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Device], device);

        if (os != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Os], os);

        if (osVersion != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.OsVersion], osVersion);

        if (sdk != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.Sdk], sdk);

        if (installPublisher != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.InstallPublisher], installPublisher);

        if (installSite != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.InstallSite], installSite);

        if (installCampaign != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.InstallCampaign], installCampaign);

        if (installAdgroup != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.InstallAdgroup], installAdgroup);

        if (installAd != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.InstallAd], installAd);

        if (installKeyword != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.InstallKeyword], installKeyword);

        if (facebookID != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.FacebookID], facebookID);


        if (android_adID != null)
            designObject.Add(GA_ServerFieldTypes.Fields[GA_ServerFieldTypes.FieldType.AndroidAdID], android_adID);

        // Example: NewUser(Gender.Unknown, null, null) leaves the table empty, so the warning is
        // logged and nothing is queued.
        if (designObject.Count == 0)
        {
            GA.LogWarning("GA: No data to send with NewUser event; event will not be added to queue");
            return;
        }
        
        // Hands the finished table to the queue under the GA_User category, passing false as the
        // third argument of AddItem.
        GA_Queue.AddItem(designObject, GA_Submit.CategoryType.GA_User, false);
    }

    /// <summary>
    /// Unknown is the first member and therefore the default value; it produces no gender field.
    /// </summary>
    public enum Gender
    {
        Unknown,
        Male,
        Female
    };
}
