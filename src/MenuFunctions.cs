/*
 * Connects options-menu widgets to saved preferences and to the player. On Start it reads
 * PlayerPrefs into fields and then into the UIManager toggles and sliders, and starts InputManager
 * and MenuManager. Each option handler reads its widget, saves the value under the same
 * PlayerPrefs key Start reads, and passes it to the player if one was found. The sensitivity
 * slider and input field handlers copy values between each other, and the match option copies one
 * axis onto the other. The remaining handlers hand off to MenuManager or InputManager, and
 * QuitToMenu reloads the main menu scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuFunctions : MonoBehaviour
{
    ExamplePlayer player;

    /// <summary>
    /// Cleared every frame in Update and set when a slider handler copies its value to the other
    /// axis, so the other axis's handler does not copy it back in the same frame.
    /// </summary>
    bool sensMatched = false;

    float verticalSensitivity = 1f;
    float horizontalSensitivity = 1f;

    bool toggleSprint;
    bool toggleWalk;

    bool matchSensitivity = true;

    // Start is called before the first frame update
    void Start()
    {
        // The player checks in the handlers below use Unity's bool conversion, which is false when
        // this component is missing or destroyed.
        player = GameObject.Find("Player").GetComponent<ExamplePlayer>();

        // PlayerPrefs has no bool type, so toggles are saved as 1 or 0, and a missing key means
        // off.
        toggleSprint = (PlayerPrefs.GetInt("sprinttog", 0) == 1) ? true : false;
        toggleWalk = (PlayerPrefs.GetInt("sneaktog", 0) == 1) ? true : false;
        
        verticalSensitivity = PlayerPrefs.GetFloat("vertsens", 1f);
        horizontalSensitivity = PlayerPrefs.GetFloat("horzsens", 1f);
        // Matching is on unless the saved value is 0.
        matchSensitivity = PlayerPrefs.GetInt("sensmatch", 1) == 1;
        // The fields are loaded before the widgets are set, so any change handler fired by these
        // assignments reads back the same values.
        UIManager.UI.matchSensitivitiesToggle.GetComponent<Toggle>().isOn = matchSensitivity;


        UIManager.UI.toggleSprintToggle.GetComponent<Toggle>().isOn = toggleSprint;
        UIManager.UI.toggleWalkToggle.GetComponent<Toggle>().isOn = toggleWalk;

        UIManager.UI.horzSlider.value = horizontalSensitivity;
        UIManager.UI.vertSlider.value = verticalSensitivity;

        InputManager.ForcedStart();
        MenuManager.InitializeMenuManager(player);
        // yInverted is read only after InputManager.ForcedStart has run.
        UIManager.UI.invertYToggle.GetComponent<Toggle>().isOn = InputManager.yInverted;
    }

    // Update is called once per frame
    void Update()
    {
        // Resetting here allows one copy between the axes per frame.
        sensMatched = false;
    }

    #region OptionsMenu
    public void HorizontalSensitivitySliderChange()
    {
        // The input field is updated and the value saved and sent to the player before the copy to
        // the other axis.
        SensitivitySliderChange(UIManager.UI.horzSlider, UIManager.UI.horzInputField, ref horizontalSensitivity);

        PlayerPrefs.SetFloat("horzsens", horizontalSensitivity);

        if (player)
        {
            player.HorizontalSensitivityChange(horizontalSensitivity);
        }

        if (matchSensitivity && !sensMatched)
        {
            sensMatched = true;
            // For example, setting horizontal to 2.5 with matching on sets vertical to 2.5, and
            // the vertical handler then skips copying back because sensMatched is already true.
            UIManager.UI.vertSlider.value = UIManager.UI.horzSlider.value;
        }
    }
    /// <summary>
    /// Unlike the slider handler, this does not copy the value to the other axis.
    /// </summary>
    public void HorizontalSensitivityInputFieldChange()
    {
        SensitivityInputFieldChange(UIManager.UI.horzInputField, UIManager.UI.horzSlider, ref horizontalSensitivity);

        PlayerPrefs.SetFloat("horzsens", horizontalSensitivity);


        if (player)
        {
            player.HorizontalSensitivityChange(horizontalSensitivity);
        }
    }

    public void VerticalSensitivitySliderChange()
    {
        SensitivitySliderChange(UIManager.UI.vertSlider, UIManager.UI.vertInputField, ref verticalSensitivity);
        PlayerPrefs.SetFloat("vertsens", verticalSensitivity);

        if (player)
        {
            player.VerticalSensitivityChange(verticalSensitivity);
        }

        if(matchSensitivity && !sensMatched)
        {
            sensMatched = true;
            UIManager.UI.horzSlider.value = UIManager.UI.vertSlider.value;
        }
    }
    public void VerticalSensitivityInputFieldChange()
    {
        SensitivityInputFieldChange(UIManager.UI.vertInputField, UIManager.UI.vertSlider, ref verticalSensitivity);
        PlayerPrefs.SetFloat("vertsens", verticalSensitivity);

        if (player)
        {
            player.VerticalSensitivityChange(verticalSensitivity);
        }
    }
    public void SensitivityInputFieldChange(InputField input, Slider slider, ref float sensitivity)
    {
        // An empty field leaves the sensitivity unchanged.
        if(input.text != "")
        {
            // For a slider ranging from 0.1 to 10, text "15" stores 15 but puts the slider at 10,
            // and text "0.1" or lower is reset to 0.1 without assigning sensitivity.
            if(float.Parse(input.text) > slider.minValue)
            {
                sensitivity = float.Parse(input.text);
                slider.value = Mathf.Min(sensitivity, slider.maxValue);
            }
            else
            {
                input.text = slider.minValue.ToString();
                slider.value = slider.minValue;
            }
        }
    }

    public void SensitivitySliderChange(Slider slider, InputField input, ref float sensitivity)
    {
        sensitivity = slider.value;
        // ToString uses the current culture, which is the same format float.Parse reads back.
        input.text = sensitivity.ToString();
    }

    public void ToggleInvertY()
    {
        InputManager.yInverted = UIManager.UI.invertYToggle.GetComponent<Toggle>().isOn;
        PlayerPrefs.SetInt("yinvert", (InputManager.yInverted) ? 1 : 0);
    }

    public void ToggleMatchSensitivity()
    {
        matchSensitivity = UIManager.UI.matchSensitivitiesToggle.GetComponent<Toggle>().isOn;

        if (matchSensitivity)
        {
            // The two axes are matched to whichever sensitivity is higher, so horizontal 3 and
            // vertical 2 become 3 and 3.
            if (UIManager.UI.horzSlider.value > UIManager.UI.vertSlider.value)
            {
                UIManager.UI.vertSlider.value = UIManager.UI.horzSlider.value;
            }
            else
            {
                UIManager.UI.horzSlider.value = UIManager.UI.vertSlider.value;
            }
        }

        PlayerPrefs.SetInt("sensmatch", (matchSensitivity) ? 1 : 0);
    }

    public void ToggleWalk()
    {
        toggleWalk = UIManager.UI.toggleWalkToggle.GetComponent<Toggle>().isOn;

        // The walk toggle is saved under the "sneaktog" key, the same key Start reads.
        PlayerPrefs.SetInt("sneaktog", (toggleWalk) ? 1 : 0);

        if (player)
        {
            player.SetToggleWalk(toggleWalk);
        }
    }
    public void ToggleSprint()
    {
        toggleSprint = UIManager.UI.toggleSprintToggle.GetComponent<Toggle>().isOn;

        PlayerPrefs.SetInt("sprinttog", (toggleSprint) ? 1 : 0);

        if (player)
        {
            player.SetToggleSprint(toggleSprint);
        }
    }
    #endregion

    public void RemapController()
    {
        MenuManager.StartRemap();
    }

    public void RestoreDefaultKeyboard()
    {
        InputManager.RestoreDefaultKeyboardInputs();
    }
    public void RestoreDefaultController()
    {
        InputManager.RestoreDefaultControllerInputs();
    }
    public void RestoreDefaultMapping()
    {
        InputManager.RestoreDefaultControllerMapping();
    }

    public void CloseMainMenu()
    {
        MenuManager.CloseMainMenu();
    }
    public void OpenCustomizeMenu()
    {
        MenuManager.OpenCustomizeMenu();
    }

    public void CloseCustomizeMenu()
    {
        MenuManager.CloseCustomizeMenu();
    }

    public void CloseCurrentMenuHeader()
    {
        MenuManager.CloseCurrentMenuHeader();
    }

    public void CustomInputMatchClose()
    {
        InputManager.CustomInputMatchClose();
    }
    public void CustomInputMatchConfirm()
    {
        InputManager.CustomInputMatchConfirm();
    }

    public void CloseSaveWarningPrompt()
    {
        MenuManager.CloseSaveWarningPrompt();
    }

    public void QuitToMenu()
    {
        // Time.timeScale is global and carries across scene loads, so it is set back to 1 before
        // the main menu scene loads.
        Time.timeScale = 1f;
        SceneManager.LoadScene("MenuMain");
    }
}
