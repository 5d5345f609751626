/*
 * Holds the reward numbers as public static fields. None of them are const, so any code can change
 * them.
 */
using UnityEngine;

public class XpRewards {

    public static int XP_PER_MINUTE = 5;

    public static int MAX_MATCH_LENGTH = 10;

    public static int WIN_MATCH = 25;

    public static float WIN_BOOST = 2f;

    public static int PVP_BONUS = 25;

}
