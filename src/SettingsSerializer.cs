/*
 * Restores the graphics, audio and controls menu values from settings.txt at Start and writes them
 * back on application quit. On reading, the file's XML fills a values dictionary, and each slider
 * or toggle takes its stored value. A slider with no stored value gets its midpoint snapped to its
 * step count, and a toggle with none keeps its current value. Any read failure is logged, and the
 * menu change callbacks still run afterwards, so the menus apply whatever values the controls
 * hold. On saving, a fresh dictionary built from the controls is written as indented XML under a
 * Root element.
 */
using System;
using NWIOCommon;
using NWCommon;
using System.Xml.Linq;
using System.Xml;
using UnityEngine;
using System.IO;

public class SettingsSerializer : MonoBehaviour
{
    public GraphicsMenu graphicsMenu;
    public AudioMenu audioMenu;
    public ControlsMenu controlsMenu;
    TemplatesDatabase.ValuesDictionary mDataContainer;

    public SettingsSerializer(){
    }

    public void ReadOptionsConfigFile() {
        try {
            // A new dictionary on each read keeps keys from an earlier load out of the lookups.
            mDataContainer = new TemplatesDatabase.ValuesDictionary();
            Debug.Log("Read : " + ApplicationStorage.mSettingsPath + "settings.txt");
            using (Stream textStream = ApplicationStorage.GetFile(ApplicationStorage.mSettingsPath + "settings.txt", FileMode.OpenOrCreate, FileAccess.Read))
                using (XmlReader reader = XmlReader.Create(textStream))
                {
                    // Parsing comes before any assignment, so a parse failure leaves every control
                    // unchanged.
                    XElement baseElement = XElement.Load(reader);
                    mDataContainer.Load(baseElement);
                    Debug.Log("Done");

                    // The default is round(0.5 * steps) / steps: with 4 steps it is round(2) / 4 =
                    // 0.5, and with 3 steps round(1.5) / 3 = 2 / 3.
                    graphicsMenu.bloomSlider.value = mDataContainer.GetValue<float>("bloom", Mathf.Round(0.5f * (float)graphicsMenu.bloomSlider.numberOfSteps) / (float)graphicsMenu.bloomSlider.numberOfSteps);
                    graphicsMenu.shadowToggle.value = mDataContainer.GetValue<bool>("shadows", graphicsMenu.shadowToggle.value);
                    graphicsMenu.fogToggle.value = mDataContainer.GetValue<bool>("fog", graphicsMenu.fogToggle.value);
                    graphicsMenu.visibilitySlider.value = mDataContainer.GetValue<float>("visibility", Mathf.Round(0.5f * (float)graphicsMenu.visibilitySlider.numberOfSteps) / (float)graphicsMenu.visibilitySlider.numberOfSteps);

                    audioMenu.soundSlider.value = mDataContainer.GetValue<float>("soundvol", Mathf.Round(0.5f * (float)audioMenu.soundSlider.numberOfSteps) / (float)audioMenu.soundSlider.numberOfSteps);
                    audioMenu.musicSlider.value = mDataContainer.GetValue<float>("musicvol", Mathf.Round(0.5f * (float)audioMenu.musicSlider.numberOfSteps) / (float)audioMenu.musicSlider.numberOfSteps);

                    controlsMenu.sensitivitySlider.value = mDataContainer.GetValue<float>("sensitivity", Mathf.Round(0.5f * (float)controlsMenu.sensitivitySlider.numberOfSteps) / (float)controlsMenu.sensitivitySlider.numberOfSteps);
                }
            }
        catch(Exception e) {
            // The exception is logged and not rethrown, so the callbacks below run in every case.
            Debug.LogException(e);
        }

        // The callbacks come after the try block so the controls' values are applied whether or
        // not the read succeeded.
        graphicsMenu.OnBloomChanged();
        graphicsMenu.OnLightChanged();
        graphicsMenu.OnVisibilityChanged();

        audioMenu.OnSoundChanged();
        audioMenu.OnMusicChanged();

        controlsMenu.OnSensitivityChanged();
    }

    public void SaveOptionsConfigFile() { 
        // Replacing the dictionary means only the seven keys set below are written.
        mDataContainer = new TemplatesDatabase.ValuesDictionary();

        mDataContainer.SetValue("bloom", graphicsMenu.bloomSlider.value);
        mDataContainer.SetValue("shadows", graphicsMenu.shadowToggle.value);
        mDataContainer.SetValue("fog", graphicsMenu.fogToggle.value);
        mDataContainer.SetValue("visibility", graphicsMenu.visibilitySlider.value);

        mDataContainer.SetValue("soundvol", audioMenu.soundSlider.value);
        mDataContainer.SetValue("musicvol", audioMenu.musicSlider.value);

        mDataContainer.SetValue("sensitivity", controlsMenu.sensitivitySlider.value);

        Debug.Log("Write : " + ApplicationStorage.mSettingsPath + "settings.txt");
        // FileMode.Create replaces any earlier file; there is no catch here, so a failure reaches
        // the caller.
        using (Stream textStream = ApplicationStorage.GetFile(ApplicationStorage.mSettingsPath + "settings.txt", FileMode.Create, FileAccess.Write))
        {
            XElement baseElement = new XElement("Root");
            var writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(textStream, writerSettings))
            {
                // The dictionary fills baseElement before it is written; reversing these two steps
                // would write an empty Root.
                mDataContainer.Save(baseElement);
                baseElement.WriteTo(writer);
            }
            Debug.Log("Done");
        }
    }
    void Start() {
        ReadOptionsConfigFile();
    }
    void OnApplicationQuit() {
        SaveOptionsConfigFile();
    }
}
