/*
 * Drives a material's _blurSizeXY from the Up and Down buttons, raising or lowering it by one unit
 * per second held and keeping it within 0 to 20, and prints the current value on screen.
 */
using UnityEngine;

public class BlurControl : MonoBehaviour {
	
	private float value;

	// Use this for initialization
	void Start () {
		value = 0.0f;
		transform.GetComponent<Renderer>().material.SetFloat("_blurSizeXY", value);
	}
	
	// Update is called once per frame
	void Update () {	
		if(Input.GetButton("Up")){
			value += Time.deltaTime;

            if ( value > 20.0f )
            {
                value = 20.0f;
            }
			
			transform.GetComponent<Renderer>().material.SetFloat("_blurSizeXY", value);			
		}
		else if(Input.GetButton("Down")){

            value = ( value - Time.deltaTime ) % 20.0f;
			
			if(value < 0){
				value = 0;
			}
			
			transform.GetComponent<Renderer>().material.SetFloat("_blurSizeXY", value);
		}
	}
	
	void OnGUI(){
		GUI.TextArea(new Rect(10, 10, 200, 50), "Press the 'Up' and 'Down' arrows \nto interact with the blur plane\n"+"Current value: "+value);
	}
}
