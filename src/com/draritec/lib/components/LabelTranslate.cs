/*
 * Sets the attached Text to the translation of key, or of the object's name when key is empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.draritec.lib.components {

	public class LabelTranslate : MonoBehaviour {

		public string key;

		void Start() {
			Refresh();
		}

		public void Refresh() {
			Text label = GetComponent<Text>();
			if (label == null) return;
			label.text = Translator.Str(string.IsNullOrEmpty(key) ? gameObject.name : key);
		}
	}

}
