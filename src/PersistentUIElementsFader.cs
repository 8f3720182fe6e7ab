/*
 * Fades the CanvasGroup on this object in when it is enabled after the first menu load, and out
 * when ScrambleMenu raises OnStartMatch. Instance finds the object lazily, and Awake destroys any
 * second copy.
 */
using UnityEngine;

public class PersistentUIElementsFader : MonoBehaviour
{
    [SerializeField] float transitionDuration = 1f;
    bool fadeOut = false;
    float alphaDelta;
    CanvasGroup canvasGroupToFade;

    private static PersistentUIElementsFader instance;
    public static PersistentUIElementsFader Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<PersistentUIElementsFader>();
            return instance;
        }
        set
        {
            instance = value;
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        canvasGroupToFade = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        CyreNor.ScrambleMenu.OnStartMatch += FadeOut;
        if (!CyreNor.ScrambleMenu.IsFirstLoad)
            FadeIn();
    }

    void FadeIn()
    {
        // OnEnable runs before Start, so FadeIn fetches the CanvasGroup itself on the first
        // enable.
        if (!canvasGroupToFade)
            canvasGroupToFade = GetComponent<CanvasGroup>();
        canvasGroupToFade.alpha = 0f;
        fadeOut = false;
        // The step is fixed from the calling frame's deltaTime. With 0.02 s and a 1 s duration,
        // each Update moves alpha by 0.02 and ends in about 50 frames, whatever later frame times
        // are.
        alphaDelta = Time.deltaTime / transitionDuration;
    }

    private void OnDisable()
    {
        CyreNor.ScrambleMenu.OnStartMatch -= FadeOut;
    }

    public void FadeOut()
    {
        fadeOut = true;
        alphaDelta = Time.deltaTime / transitionDuration;
    }

    void Update()
    {
        if (fadeOut)
        {
            canvasGroupToFade.alpha -= alphaDelta;
            if (canvasGroupToFade.alpha < 0)
            {
                canvasGroupToFade.alpha = 0;
            }
        }
        else
        {
            // Fading in keeps adding until alpha reaches 1, then pins it there.
            if (canvasGroupToFade.alpha < 1)
            {
                canvasGroupToFade.alpha += alphaDelta;
            }
            else
            {
                canvasGroupToFade.alpha = 1;
            }
        }
    }
}
