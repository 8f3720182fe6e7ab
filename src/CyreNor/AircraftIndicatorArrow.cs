using UnityEngine;
using UnityEngine.UI;

namespace CyreNor {
public class AircraftIndicatorArrow : MonoBehaviour
{
	/// <summary>
	/// Falls back to the Image on this GameObject when none is assigned.
	/// </summary>
	public Image image;
	public Image FactionIcon;
	public Aircraft aircraft;

	// Start is called before the first frame update
	void Start()
	{
		if(!image)
			image = gameObject.GetComponent<Image>();
	}
}
}
