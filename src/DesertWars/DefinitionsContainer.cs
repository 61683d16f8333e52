/*
 * Collects every distinct character used by the localization texts and writes them to three text
 * files, one for the European locales, one for Japanese and Korean, and one for Chinese. It also
 * holds the serialized definitions and localization data and passes Unity's after-load callback on
 * to the definitions. The character scan is an editor action started from the component's context
 * menu.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Defs;
using UnityEngine;

namespace DesertWars
{
	public partial class DefinitionsContainer : MonoBehaviour, ISerializationCallbackReceiver
	{
		/// <summary>
		/// OnAfterDeserialize passes to this object, so its own post-load step runs each time Unity
		/// deserializes the component.
		/// </summary>
		[SerializeField] private Definitions _definitions;
		[SerializeField] private LocalizationDefContainer _localizationDefContainer;

		public Definitions Defs => _definitions;
		public LocalizationDefContainer LocalizationDefContainer => _localizationDefContainer;

		/// <summary>
		/// Nothing is prepared before saving; only the after-load hook does work.
		/// </summary>
		public void OnBeforeSerialize()
		{
		}

		public void OnAfterDeserialize()
		{
			_definitions.OnAfterDeserialize();
		}

		/// <summary>
		/// Writes into Application.dataPath and overwrites any file with the same name.
		/// </summary>
		[ContextMenu("Get all chars")]
		public void GetAllChars()
		{
			var uniqueChars = new HashSet<char>();
			var uniqueJpKrChars = new HashSet<char>();
			var uniqueCnChars = new HashSet<char>();
			
			// Rows before index 13 are skipped. A null locale string in any later row throws,
			// because ToLower, ToUpper and UnionWith all need a value.
			for (var i = 13; i < _localizationDefContainer.LocalizationDef.Count; i++)
			{
				var localizationDef = _localizationDefContainer.LocalizationDef[i];

				// Both case forms are added, so a row holding only 'é' also adds 'É'. Case mapping
				// follows the current culture.
				uniqueChars.UnionWith(localizationDef.ru_RU.ToLower());
				uniqueChars.UnionWith(localizationDef.ru_RU.ToUpper());

				uniqueChars.UnionWith(localizationDef.en_US.ToLower());
				uniqueChars.UnionWith(localizationDef.en_US.ToUpper());

				uniqueChars.UnionWith(localizationDef.fr_FR.ToLower());
				uniqueChars.UnionWith(localizationDef.fr_FR.ToUpper());

				uniqueChars.UnionWith(localizationDef.it_IT.ToLower());
				uniqueChars.UnionWith(localizationDef.it_IT.ToUpper());

				uniqueChars.UnionWith(localizationDef.de_DE.ToLower());
				uniqueChars.UnionWith(localizationDef.de_DE.ToUpper());

				uniqueChars.UnionWith(localizationDef.es_ES.ToLower());
				uniqueChars.UnionWith(localizationDef.es_ES.ToUpper());

				uniqueChars.UnionWith(localizationDef.es_MX.ToLower());
				uniqueChars.UnionWith(localizationDef.es_MX.ToUpper());

				uniqueChars.UnionWith(localizationDef.pt_BR.ToLower());
				uniqueChars.UnionWith(localizationDef.pt_BR.ToUpper());

				uniqueChars.UnionWith(localizationDef.pt_PT.ToLower());
				uniqueChars.UnionWith(localizationDef.pt_PT.ToUpper());
				
				// These scripts are added as they are, with no case forms, into their own sets.
				uniqueJpKrChars.UnionWith(localizationDef.ja_JP);
				uniqueJpKrChars.UnionWith(localizationDef.ko_KR);

				uniqueCnChars.UnionWith(localizationDef.zh_CN);
				uniqueCnChars.UnionWith(localizationDef.zh_TW);
			}

			// Characters come out in HashSet enumeration order, not sorted.
			var charArray = uniqueChars.ToArray();
			string charsResult = new string(charArray);
			Debug.Log(uniqueChars.Count + " chars");
			Debug.Log(charsResult);

			string path = Application.dataPath + "/chars.txt";
			Debug.Log(path);

			File.WriteAllText(path, charsResult);
			
			
			var jpKrCharArray = uniqueJpKrChars.ToArray();
			string jpKrResult = new string(jpKrCharArray);
			Debug.Log(uniqueJpKrChars.Count + " jp kr chars");
			Debug.Log(jpKrResult);
			
			string jpKrPath = Application.dataPath + "/jp_kr_chars.txt";
			Debug.Log(jpKrPath);

			File.WriteAllText(jpKrPath, jpKrResult);
			
			
			var cnCharArray = uniqueCnChars.ToArray();
			string cnResult = new string(cnCharArray);
			Debug.Log(uniqueCnChars.Count + " cn chars");
			Debug.Log(cnResult);
			
			string cnPath = Application.dataPath + "/cn_chars.txt";
			Debug.Log(cnPath);

			File.WriteAllText(cnPath, cnResult);
		}
	}
}
