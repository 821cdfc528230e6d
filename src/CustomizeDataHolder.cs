using UnityEngine;

public class CustomizeDataHolder : MonoBehaviour {

    private CustomizeData customizeData;

    public CustomizeData Data {
        get { return customizeData; }
        // Awake creates one instance per holder; the internal setter lets code in the same
        // assembly swap it.
        internal set { customizeData = value; }
    }

    void Awake() {
        CustomizeItems.Load();
        this.customizeData = new CustomizeData();
        Data = customizeData;
    }

}
