/*
 * Declares the enumerations nested in the partial EndGamesAPI MonoBehaviour. They cover player
 * identity kinds, server environments, social request handling, purchase results, wire format and
 * encryption choices, data loading, offline actions and logging verbosity, and hold only value
 * definitions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using MessagePack;
using NameValueArray = System.Collections.Generic.KeyValuePair<string, string>[];

public partial class EndGamesAPI : MonoBehaviour
{
    public enum PlayerIDType
    {
        EndAccountID,
        PlatformUserID,
        PlatformUserID2
    }

    public enum Environment
    {
        /// <summary>
        /// Values are numbered explicitly, so adding a member elsewhere leaves the existing numbers
        /// unchanged.
        /// </summary>
        DEFAULT = 0,
        DEV = 1,
        PTS = 2,
        LIVE = 3,
        SYLELIX_LOCAL = 4,
		MOBILE = 5,
        LOCAL = 6,
        TEST = 7,
        DEMO = 8,
        PDLATEST = 9
    }

	public enum SocialRequestAction
	{
		AcceptAndSend = 0,
		Accept,
		Ignore
	}

	public enum SocialRequestSource
	{
		MFS = 0,
		Inbox
	}

    public enum PurchaseResponse
    {
        SUCCESS,
        FAILED,
        NOT_FOUND,
        NOT_ENOUGH_CASH,
        ALREADY_OWNED
    }

    public enum ResponseFormat
    {
        JSON = 0,
        MSGPACK = 1
    }

    public enum RequestEncryption
    {
        NONE = 0,
        ALL_REQUESTS = 1,
        SENSITIVE_REQUESTS = 2,
        /// <summary>
        /// PLAINTEXT and NO_REQUESTS share value 0 with NONE, so they compare equal, and ToString
        /// on that value may print any of the three names.
        /// </summary>
        PLAINTEXT = NONE,
        NO_REQUESTS = NONE,
    }

    public enum LoadStyle
    {
        NONE,

        PRELOAD,

        LAZYLOAD,

        REFRESH,

        /// <summary>
        /// NEVER is an alias of NONE, so both hold 0 and cannot be told apart at run time.
        /// </summary>
        NEVER = NONE
    }

    public enum LoadType
    {
        GAME_INFO,
        OPTIONS,
        NEWS,
        USER_INFO,
        USER_INFO_REFRESH,
        SAVE_USER_INFO,
        USER_OPTIONS,
        SAVE_USER_OPTIONS,
        FRIENDS,
        SESSION_START,
        DRAGON_SHOP_DETAILS
    }    

    /// <summary>
    /// Protected, so only EndGamesAPI and its subclasses can name these values.
    /// </summary>
    protected enum OfflineActions
    {
        START_MATCH,
        FINISH_MATCH,
        REQUEST_ACHIEVEMENT,
        FINISH_ONLINE_MATCH,
        HONOR_PLAYER,
        DAILY_GAME,
        COMBINE_TECH,
        FINISH_TECH_COMBINE,
        COLLECT_FORGE_ELEMENT
    }

    public enum LogLevel
    {
        NONE,
        IMPORTANT,
        ERROR,
        WARNING,
        NOTIFICATION,
        DEBUG
    }
}
