/*
 * Loads the translation for the device's system language when this object awakes.
 */
using UnityEngine;
 
 public class Initializer : MonoBehaviour 
 {
     void Awake()
     {
         TranslationManager.Instance.LoadLanguage( Application.systemLanguage );
     }
 }
