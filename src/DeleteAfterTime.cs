using UnityEngine;

public class DeleteAfterTime : MonoBehaviour
{
    public float TimeToDelete = 2f;

    private float TimeLeft;

    private void Start()
    {
        TimeLeft = TimeToDelete;
    }

    private void OnEnable()
    {
        TimeLeft = TimeToDelete;
    }

    private void Update()
    {
        // Returns the object to the pool once TimeToDelete seconds have passed since it was enabled.
        TimeLeft -= Time.deltaTime;
        if (TimeLeft <= 0f)
        {
            GameObjectPoolManager.Destroy(base.gameObject);
        }
    }
}
