/*
 * Each frame, puts the object's local x and y on the main camera's world x and y and keeps its own
 * z, fetching Camera.main again when the cached camera is missing or inactive.
 */
using UnityEngine;

public class SunScript : MonoBehaviour
{
	private Camera targetCam;

	private void Update()
	{
		if (targetCam == null)
		{
			targetCam = Camera.main;
		}
		else if (!targetCam.gameObject.activeInHierarchy)
		{
			targetCam = Camera.main;
		}
		else
		{
			base.transform.localPosition = new Vector3(targetCam.transform.position.x, targetCam.transform.position.y, base.transform.localPosition.z);
		}
	}
}
