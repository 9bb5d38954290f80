/*
 * When navigation is enabled and a target object is set, this computes a viewpoint above and
 * behind the target and passes it to the Camera3DController. Each frame after that, it eases this
 * transform toward that point and turns it toward the target. It stops once it is within one unit
 * and one degree. A zero vector in moveCameraTo or lookAtCamera means that part of the move has
 * finished or was never set.
 */
using UnityEngine;

public class NavigateToPoint : MonoBehaviour {
	
	public GameObject lookAtObject;

	Camera3DController cam;
	void Start () {
		cam = GetComponent<Camera3DController>();
	}

    Quaternion toRotation;

    public void enableNavigation(bool ena){
        navigationEnabled = ena;
    }
	public bool navigationEnabled = false;
	// Update is called once per frame
	void Update () {
		if (navigationEnabled){
			if (lookAtObject!=null){
                GetComponent<Camera3DController>().enabled = false;
                // The temporary copy exists only so that Translate works in the target's local
                // frame. For example, with distance 6 the viewpoint is 6 up and 15 back along the
                // target's own axes. The copy is destroyed right away.
                GameObject instanceObject = Instantiate(lookAtObject);
                instanceObject.transform.rotation = lookAtObject.transform.rotation;
				instanceObject.transform.position = lookAtObject.transform.position;
				instanceObject.transform.Translate(new Vector3(0,distance,-distance*2.5f));
				moveCameraTo = instanceObject.transform.position;
				lookAtCamera = lookAtObject.transform.position;
				Destroy(instanceObject);

                cam.targetOffset = Vector3.zero;
                cam.target.transform.position = lookAtObject.transform.position;

                cam.position = moveCameraTo;
                cam.desiredRotation = Quaternion.LookRotation(lookAtCamera - moveCameraTo);

                // Clearing the target makes this setup run once per target; later frames only do
                // the easing below.
                lookAtObject = null;
			}

			double distanceToMove = 0;
			if (moveCameraTo!=Vector3.zero){
				// The factor 2·deltaTime closes a fixed share of the remaining gap each frame, so
				// the approach slows down and the one-unit threshold is what ends it.
				this.transform.position = Vector3.Lerp (this.transform.position, moveCameraTo, 2f * Time.deltaTime);
				distanceToMove = System.Math.Abs(Vector3.Distance(this.transform.position,moveCameraTo));
				if (distanceToMove<1){
					moveCameraTo = Vector3.zero; // << this is when finish!		
				}
			}
            if (lookAtCamera != Vector3.zero){

				Vector3 lookPos = lookAtCamera - transform.position;
				toRotation = Quaternion.LookRotation(lookPos);

                this.transform.rotation = Quaternion.Lerp(this.transform.rotation, toRotation, 2f * Time.deltaTime);


                // distanceToMove stays 0 once moveCameraTo is zero, so after the move ends only
                // the angle test decides when turning stops.
                if (Mathf.Abs(Quaternion.Angle(this.transform.rotation,toRotation))<1 && distanceToMove<1){
                    lookAtCamera = Vector3.zero; // << this is when finish!
                }

            }
		}


	}
	public float distance = 6;
    public Vector3 moveCameraTo = Vector3.zero;
	public Vector3 lookAtCamera = Vector3.zero;
	void LateUpdate(){
		
		
		
	}
}
