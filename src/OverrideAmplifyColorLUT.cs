/*
 * On enable, in the editor too, assigns the LUT texture whose name equals the loaded scene's name
 * to this object's AmplifyColorEffect. If there is no match or no effect, nothing changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class OverrideAmplifyColorLUT : MonoBehaviour {

	public Texture2D[] lutTextures;
	
	void OnEnable()
	{
		if (lutTextures != null)
		{
			Texture2D lutTexture = null;

			string levelName = Application.loadedLevelName;
			
			int arrayLength = lutTextures.Length;
			for(int i = 0; i < arrayLength; i++)
			{
				// The first matching texture wins.
				if (levelName == lutTextures[i].name)
				{
					lutTexture = lutTextures[i];
					break;	
				}	
			}
			
			if (lutTexture != null)
			{ 
				AmplifyColorEffect effect = GetComponent<AmplifyColorEffect>();
				if (effect)
				{
					effect.LutTexture = lutTexture;
				}
			}
		}
	}
}
