using UnityEngine;
using UnityEngine.SceneManagement;

public class Init: MonoBehaviour
{

    public void Awake()
    {
        Application.targetFrameRate = 60;
    }

    // Start is called before the first frame update
    public void Start()
    {
        SceneManager.LoadScene("Bootstrap");
    }
}
