/*
 * While enabled, answers GetMaterialColor queries with the renderer material's _TintColor;
 * OnChangeMaterialColor sets that same property.
 */
using UnityEngine;

public class ChangeMaterialColor : MonoBehaviour
{
  
  public virtual void OnEnable()
  {
      Messenger<Color>.AddListener(gameObject, MsgKeys.GetMaterialColor, OnGetMaterialColor);
  }

    public virtual void OnDisable()
    {
      Messenger<Color>.RemoveListener(gameObject, MsgKeys.GetMaterialColor, OnGetMaterialColor);
  }

  private void OnChangeMaterialColor( Color NewColor )
  {
      // Renderer.material gives this renderer its own material instance, so other renderers
      // sharing the asset are unaffected.
      GetComponent<Renderer>().material.SetColor("_TintColor", NewColor);
  }

  private void OnGetMaterialColor(ref Color CurrentColor)
  {
      CurrentColor = GetComponent<Renderer>().material.GetColor("_TintColor");
  }

}
