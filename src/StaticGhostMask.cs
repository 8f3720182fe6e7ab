using System.Collections.Generic;
using UnityEngine;
using CyreNor;

/// <summary>
/// Feeds ghost shader positions so the ghost can shade relative to its real aircraft.
/// </summary>
public class StaticGhostMask : MonoBehaviour
{
    [SerializeField] private List<Renderer> ghostRenderers;
    [SerializeField] private Transform shadeOrigin;

    private Aircraft ParentAircraft;
    
    // Start is called before the first frame update
    void Start()
    {
        GetAircraftParent();
    }   

    private void GetAircraftParent()
    {
        // Searches from the parent upward, so a Ghost on this same object is not found.
        Ghost ghost = transform.parent.GetComponentInParent<Ghost>();
        if (ghost != null)
        {
            ParentAircraft = ghost.AircraftReference;
        }
    }

    private void LateUpdate()
    {
        // Retries every frame until a Ghost with an aircraft is found; until then nothing is set.
        if (ParentAircraft == null) 
            GetAircraftParent();
        if (ParentAircraft == null)
            return;

        foreach(Renderer renderer in ghostRenderers)
        {
            // Accessing .material creates a per-renderer material instance on first use.
            renderer.material.SetVector("_GhostShadeOrigin", shadeOrigin.position);
            renderer.material.SetVector("_RealAircraftPosition", ParentAircraft.transform.position);
        }
    }

    void OnMouseUpAsButton()
    {
        HandleClick();
    }
    public void HandleClick()
    {
        //don't perform on-3d-object mouse functions when over on-panel UI
        if (UIEventChecker.isOverUI) { return; }
        // Clicks that pass through on-screen UI are ignored before the ghost view toggles.
        ScrambleEngineManager.ScrambleCam_Game.ToggleIsViewingGhost();
    }
}
