/*
 * Plays one of two named sound effects, chosen by whether the inventory reports an item as
 * collected; missing references are found in the scene.
 */
using UnityEngine;

//===========================================================
// optional script for setting SFX by items collected
public class csSFXChooser : MonoBehaviour
{

    public csAudioPlayer    m_csAudioPlayerSFX;
    public csInventory      m_csInventory;
    public string           strItemToCheck;
    public string           strYesItem;
    public string           strNoItem;

    //--------------------------------------------------------
    void OnEnable()
    {
        // Missing references are looked up as the first instance in the scene on every enable.
        if (m_csInventory == null)
            m_csInventory = FindObjectOfType<csInventory>();

        if (m_csAudioPlayerSFX == null)
            m_csAudioPlayerSFX = FindObjectOfType<csAudioPlayer>();
    }

    //--------------------------------------------------------
    // called by hotspot when on
    public void PlaySound()
    {
        // The yes sound plays when the item counts as collected; otherwise the no sound plays.
        if (m_csInventory.CheckCollectedItem(strItemToCheck, true))
        {
            m_csAudioPlayerSFX.PlaySoundByName(strYesItem);
        }
        else
        {
            m_csAudioPlayerSFX.PlaySoundByName(strNoItem);
        }
    }
}
