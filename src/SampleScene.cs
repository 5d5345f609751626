/*
 * Drives a material preview. Start puts the first material, the first matcap texture and the
 * checker texture on the model's renderer. OnGUI draws buttons that swap the matcap or the
 * material, plus a toggle that hides the model and moves the peanut object.
 */
using UnityEngine;

public class SampleScene : MonoBehaviour
{

public Texture2D[] textures = new Texture2D[0];
public Material[] materials = new Material[0];
public Texture2D checker;
public GameObject model;
private Renderer modelRenderer;
private GameObject peanut;
private bool toonSample;

void Start()
{
	modelRenderer = model.GetComponent<Renderer>();
	if(modelRenderer == null) modelRenderer = model.GetComponentInChildren<Renderer>();
	// sharedMaterial edits change the material asset itself for every renderer using it, not a
	// per-object copy.
	modelRenderer.sharedMaterial = materials[0];
	modelRenderer.sharedMaterial.SetTexture("_MatCap", textures[0]);
	modelRenderer.sharedMaterial.SetTexture("_MainTex", checker);
	peanut = GameObject.Find("peanut");
}

void Update()
{
	if(Input.GetKeyDown(KeyCode.Escape)) Application.Quit();
}

void OnGUI()
{
	if (!toonSample)
	{
		for (int i=0; i<textures.Length; i++)
		{
			if (textures[i] != null) if (GUI.Button(new Rect(5, 5 + 45 * i, 80, 40), textures[i].name))
			{
				modelRenderer.sharedMaterial.SetTexture("_MatCap", textures[i]);
			}
		}	
		for (int i=0; i<materials.Length; i++)
		{
			if (materials[i] != null) if (GUI.Button (new Rect (Screen.width - 205, 5 + 45 * i, 200, 40), materials[i].name.Replace (" Material", string.Empty)))
			{
				// The current matcap is read before the swap and reapplied, so the chosen texture
				// survives a material change.
				Texture matCap = modelRenderer.sharedMaterial.GetTexture("_MatCap");
				modelRenderer.sharedMaterial = materials[i];
				modelRenderer.sharedMaterial.SetTexture("_MatCap", matCap);
				modelRenderer.sharedMaterial.SetTexture("_MainTex", checker);
			}
		}
	}

	// Without a peanut object, the toon toggle button is not drawn.
	if (peanut == null) return;
	if (!toonSample)
	{
		if (GUI.Button (new Rect (Screen.width - 105, Screen.height - 105, 100, 100), "Toon Sample\nwith a Model"))
		{
			Vector3 pos = peanut.transform.position;
			// Peanut is placed at z 0 here and back at z -1000 on Back, alongside toggling the
			// model.
			pos.z = 0f;
			peanut.transform.position = pos;
			model.SetActive(false);
			toonSample = true;
		}
	}
	else
	{
		if (GUI.Button (new Rect (Screen.width - 105, Screen.height - 105, 100, 100), "Back"))
		{
			Vector3 pos = peanut.transform.position;
			pos.z = -1000f;
			peanut.transform.position = pos;
			model.SetActive(true);
			toonSample = false;
		}
	}

} }
