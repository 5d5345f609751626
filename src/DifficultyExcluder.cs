/*
 * Destroys its GameObject at Start unless GlobalSettings.sAdventureDifficulty matches an entry of
 * m_RequiredDifficulty; an empty array always destroys it.
 */
using UnityEngine;

public class DifficultyExcluder : MonoBehaviour
{
    public int[] m_RequiredDifficulty;

    private void Start()
    {
        bool isRequired = true;

        for (int i = 0; i < m_RequiredDifficulty.Length; i++)
        {
            if (GlobalSettings.sAdventureDifficulty == m_RequiredDifficulty[i])
                isRequired = false;
        }

        if (isRequired)
            Destroy(gameObject);
    }
}
