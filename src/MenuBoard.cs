using UnityEngine;

public class MenuBoard : MonoBehaviour {
	// Attributes.
    protected GameObject icon;
    protected GameObject boardGO;
    
    protected Menu parentMenu;
        
    
    // Used when asigning layout in menu. Must be set when initialized.
    
    private Transform transform;

    public virtual void DoLayout(int index, ref float y) {
		// Force the position of the board to the specified position in the menu.
		Vector3 position = transform.localPosition;
		float height = GetHeight();
		Transform leftPole = parentMenu.leftPoleTransform ?? parentMenu.middlePoleTransform;
		if (leftPole == null) Debug.LogError("pole not found");
		// Use height because the center of the lamination vertical. 
		transform.localPosition = new Vector3(position.x, -(y + 0.5f * height), leftPole.localPosition.z);
		y += height;
	}
	
    /**
     * Returns the height of the board menu. 
     * Used to specify the height in the Menu layout.
     */
    public virtual float GetHeight() {
        return transform.localScale.y * boardGO.transform.localScale.y * boardGO.GetComponent<MeshFilter>().sharedMesh.bounds.size.y;
    }
    
    /**
     * Specifies the textId to use when translating.
     */
    public virtual void Initialize(Menu parentMenu, GameObject iconPrefab, string textId) {
        this.parentMenu = parentMenu;
        transform = gameObject.transform;

		if (iconPrefab != null) {
            icon = Instantiate(iconPrefab, transform.position, transform.rotation) as GameObject;
            icon.transform.parent = transform;
            icon.transform.localPosition = new Vector3(0.4750319f, 0, 0.02090986f);
		}
        // Initialize text.
        
        if (textId != null) {
            Transform textTransform = transform.Find("Text");
            if (iconPrefab == null && ShouldCenterTextIfNoIcon()) {
                // Some languages (e.g. German) need this.
                textTransform.localPosition = new Vector3(0, textTransform.localPosition.y, textTransform.localPosition.z);
            }
			string translation = TranslationManager.Instance.GetText(textId);
            textTransform.GetComponent<TextMesh>().text = translation;
            int newLines = translation.Split(new char[] {'\n'}).Length;
            float scale = textTransform.localScale.x;
			if (newLines >= 4) 
                scale = 0.01636021f;
            else if (newLines > 1)
                scale = 0.01936021f;
			if (TranslationManager.Instance.usedLanguage == SystemLanguage.German) {
				scale *= 0.9f;
			}
			textTransform.localScale = scale * Vector3.one;
        }
        
    }
    
    public virtual bool ProcessTouchBegan(int fingerId, Vector3 hitPosition, GameObject touchedObject) {
		return false;
	}
    
    public virtual void ProcessTouchEnded(int fingerId) {
	}

    public virtual bool ProcessTouchMoved(int fingerId, Vector3 hitPosition, GameObject touchedObject) {
		return false;
	}
	
	public virtual void SetText(string text, TextAlignment alignment=TextAlignment.Left) {
	    Transform textTransform = transform.Find("Text");
        TextMesh textMesh = textTransform.GetComponent<TextMesh>();
        textMesh.text = text;
        textMesh.alignment = alignment;
        if (text.IndexOf("\n") != -1) { // If the text is more than one line, set a smaller scale to fit in the board.
            textTransform.localScale = 0.016f * Vector3.one;    
        }	    
	}
	
    protected virtual bool ShouldCenterTextIfNoIcon() {
        return true;
    }

}
