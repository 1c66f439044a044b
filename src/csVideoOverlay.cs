using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using System.Collections.Generic;


//------------------------------------------------
// Overlay script with several uses:
// 1) Overlay an affect across the main game canvas, just play one video in
//    arrVideoInfo[0] with bLooping.
//
// 2) Overlay an affect across the main game canvas, and have the "roll over deadend" feature.
//    ... this is done by setting bLooping to false, making the first canvas in arrVideoInfo
//    the ambience that stays on, the second one ... temporary -- in our case, mouse-over a deadend
//    point which transitions us between games, but also for a short-time overlays the screen with 
//    some light and noise.   This is done by calling code externally like an EventTrigger
//
//    Also note, we need the WEBM encoder that supports alpha!
public class csVideoOverlay : MonoBehaviour
{
    [System.Serializable]
    public class VideoOverlayItem
    {
        public VideoClip video;
        public Material material;
        public bool bLooping;
    }
    public List<VideoOverlayItem> arrVideos;

    public csMainGame mainGame;
    public VideoPlayer videoPlayer;
    public RawImage rawImage;

    //------------------------------------------------
    void Start()
    {
        mainGame.eventMainMenuEnter.AddListener(onEventMainMenuEnter);
        mainGame.eventMenusEnter.AddListener(onEventMenuEnter);
        mainGame.eventMenusExit.AddListener(onEventMenuExit);
        mainGame.eventLoad.AddListener(onEventLoad);


        if (videoPlayer)
        {
            // The end-of-clip callback turns off non-looping clips, so one-shot overlays hide
            // themselves.
            videoPlayer.loopPointReached += CheckVideoLooped;
        }
        // The overlay starts hidden; callers must call PlayVideo(true, idx) to show it.
        PlayVideo(false, 0);
    }

    //------------------------------------------------
    // the main menu screen is a distinct "room" - whorld of its own -- don't play
    // the video overlay in such cases
    void onEventMainMenuEnter()
    {
        PlayVideo(false, 0);
    }

    //------------------------------------------------
    // menus are distinct rooms -- don't play the video overlay on top of them
    void onEventMenuEnter()
    {
        // A resume still pending from the last menu's exit would play over this menu.
        CancelInvoke("onEventMenuExitActual");
        // Only a visible overlay is paused, so a menu never resumes a video that was stopped.
        if (rawImage.enabled)
        {
            videoPlayer.Pause();
            GetComponent<CanvasGroup>().alpha = 0.0f;
        }
    }


    //------------------------------------------------
    // menus are distinct rooms -- continue palying this canvas and video if it was
    // playing before a menu screen was invoked
    void onEventMenuExit()
    {
        // Resuming waits for the fast fade-out, so the video does not appear over the fading
        // screen.
        Invoke("onEventMenuExitActual", csMainGame.BLACK_FG_FADE_FAST_OUT);
    }

    void onEventMenuExitActual()
    {
        if (rawImage.enabled)
        {
            videoPlayer.Play();
            GetComponent<CanvasGroup>().alpha = 1.0f;
        }
    }


    //------------------------------------------------
    void onEventLoad()
    {
        PlayVideo(false, 0);
    }

    //------------------------------------------------
    public void PlayVideo(bool bPlay, int idx)
    {
        // Alpha is reset here so a hide during a menu does not leave the overlay invisible the
        // next time it plays.
        GetComponent<CanvasGroup>().alpha = 1.0f;
        // An index out of range with bPlay set only logs, and leaves the current video as it is.
        if (bPlay && 0 <= idx && idx < arrVideos.Count)
        {
            videoPlayer.clip = arrVideos[idx].video;
            rawImage.material = arrVideos[idx].material;
            videoPlayer.isLooping = arrVideos[idx].bLooping;
            rawImage.enabled = true;
            videoPlayer.Play();
        }
        else if (!bPlay)
        {
            videoPlayer.Stop();
            rawImage.enabled = false;
        }
        else
        {
            print("csVideoOverlay::PlayVideo INVALID idx/count = " + idx + ", " + arrVideos.Count);
        }
    }

    //------------------------------------------------
    void CheckVideoLooped(UnityEngine.Video.VideoPlayer vp)
    {
        print("csVideoOverlay::CheckVideoLooped videoPlayer.isLooping = " + "" + videoPlayer.isLooping);
        if (!videoPlayer.isLooping)
        {
            PlayVideo(false, 0);
        }
    }
}
