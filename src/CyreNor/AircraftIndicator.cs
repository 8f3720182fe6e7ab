/*
 * UI marker for one aircraft that shows a shared info panel for it while the pointer hovers over
 * it, and hides its own info icon meanwhile.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Pixelplacement.UI;

namespace CyreNor {
public class AircraftIndicator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Image reticleImage;
	public Image infoIconImage;
	public Aircraft aircraft;
	public AircraftInfoPanel infoPanel;

	public Material material;

	// Start is called before the first frame update
	void Start()
	{
		if(!reticleImage)
			reticleImage = gameObject.GetComponent<Image>();
		
		// Each indicator gets its own copy of the material, so changes to it don't reach other
		// images that share the original.
		material = new Material(gameObject.GetComponent<Image>().material);
		reticleImage.material = material;
	}

	public void OnPointerEnter(PointerEventData pointerEventData)
	{
		if(!Cursor.visible)
			return;
			
		infoPanel.SetDisplayAircraft(aircraft);
		infoPanel.gameObject.SetActive(true);
		infoIconImage.enabled = false;
	}

	public void OnPointerExit(PointerEventData pointerEventData)
	{
		infoPanel.gameObject.SetActive(false);
		infoIconImage.enabled = true;
	}
}
}
