/*
 * Finds a draw_flames the way fuel_source does and resets its fuel-source cache on waking and on
 * destruction, with no settings of its own.
 */
using UnityEngine;

public class not_fuel_source : MonoBehaviour {	

	draw_flames find_flames_script() {
		Transform father = transform;
		do {
			Transform flames_child = father.Find("flames");
			if(flames_child != null) {
				draw_flames flames_script = flames_child.GetComponent<draw_flames>();
				if(flames_script != null) {
					return flames_script;
				}
			}

			father = father.parent;
		} while(father != null);

		return null;
	}

	void Awake() {
		draw_flames find = find_flames_script();
		if(find != null) {
			find.Reset_Fuel_Source_Cache();
		}
	}

	void OnDestroy() {
		draw_flames find = find_flames_script();
		if(find != null) {
			find.Reset_Fuel_Source_Cache();
		}
	}
}
