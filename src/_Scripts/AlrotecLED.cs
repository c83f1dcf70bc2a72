using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the Image colour through flashSequence, holding each entry for flashTime seconds and
/// fading towards the next one when animateFlash is set.
/// </summary>
public class AlrotecLED : MonoBehaviour
{
    // Current colour 
    [HideInInspector]
    public int LEDState = 0;
    public bool animateFlash = true;
    private List<int> flashSequence;
    public float flashTime;
    public Dictionary<int,Color32> colours;

    private void Awake(){       
        colours = new Dictionary<int, Color32>();
        
        // Index 0 must be set first: SetColour calls ApplyCurrentColour, which reads
        // colours[LEDState] with LEDState 0.
        SetColour(0, // == Current colour.
            gameObject.GetComponent<UnityEngine.UI.Image>().color);

        SetColour(1, // Yellow = 0xffff00
            new Color32(255,255,0,255));

        SetColour(2, // Cyan = 0x00ffff
            new Color32(0,255,255,255));

        // Start LED with the current colour flash on and off.
        flashSequence = new List<int>(new int[] {0,1});
    }

    /// <summary>
    /// With flashTime 0 or fewer than two entries nothing animates and the last applied colour
    /// stays.
    /// </summary>
    private void Update(){
        // Work out the duration of a complete flashing sequence.
        float sequenceLen = flashTime * flashSequence.Count;

        // Check we have a sequence to play and that it has at least 2 entries.
        if ((sequenceLen > 0) && (flashSequence.Count >= 2)) {
            // Work out which sequence we are in.
            float curTime = Time.timeSinceLevelLoad;
            // Fraction of the cycle times entry count: flashTime 0.5 and two entries give a 1 s
            // cycle; at 3.7 s, 0.7 × 2 = 1.4, so entry 1.
            int sequenceIndex = (int) ((float)
                (((curTime/sequenceLen) - Math.Floor(curTime/sequenceLen)) * ((float) flashSequence.Count))
                    );

            // Check we are on the last entry.
            if (sequenceIndex >= flashSequence.Count) sequenceIndex = flashSequence.Count-1;

            // Check the current colour, or position in the sequence has changed
            if ((flashSequence[sequenceIndex] != this.LEDState) || animateFlash) {
                this.LEDState = flashSequence[sequenceIndex];

                // Work out the percentage between the current and the next colour.
                float nextColourPerc = (float) 
                    (
                        (
                            (curTime / flashTime)
                        ) - Math.Floor(curTime / flashTime)
                    );
                // The blend is the fraction through the current entry: 3.7 / 0.5 = 7.4 gives 0.4,
                // so 60% this colour and 40% the next. Without animation it is zero.
                if(!animateFlash){
                    nextColourPerc = 0f;
                }

                // Work out the index for the next colour in the sequence.
                int nextColourIdx = flashSequence[0];
                if (sequenceIndex+1 < flashSequence.Count) nextColourIdx = flashSequence[sequenceIndex+1];

                // Work out the new colour.
                float rCol = (colours[LEDState].r / 255.0f) * (1 - nextColourPerc)
                    + (colours[nextColourIdx].r / 255.0f) * nextColourPerc;
                float gCol = (colours[LEDState].g / 255.0f) * (1 - nextColourPerc)
                    + (colours[nextColourIdx].g / 255.0f) * nextColourPerc;
                float bCol = (colours[LEDState].b / 255.0f) * (1 - nextColourPerc)
                    + (colours[nextColourIdx].b / 255.0f) * nextColourPerc;
                float aCol = (colours[LEDState].a / 255.0f) * (1 - nextColourPerc)
                    + (colours[nextColourIdx].a / 255.0f) * nextColourPerc;

                // Update the button colours.
                Color newCol = new Color32(
                    (byte) (rCol * 255) , (byte) (gCol * 255) , (byte) (bCol * 255) , (byte) (aCol * 255)
                    );

                gameObject.GetComponent<UnityEngine.UI.Image>().color = newCol;

            }

        }
    }


    private void ApplyCurrentColour(){
        gameObject.GetComponent<UnityEngine.UI.Image>()
            .color = colours[LEDState];
    }

    // Change the value of the LED.
    public void SetState(int _state){
        // Out-of-range states are ignored; while a sequence is playing, Update can replace this
        // state on the next frame.
        if((_state >= 0) && (_state < colours.Count)){
            this.LEDState = _state;
            ApplyCurrentColour();
        }
    }

    // Set the LED flash sequence. Currently even and odd sequence order is allowed.
    // Sequences need to be seperated with ',' in the set string. 
    public void SetFlashSequence(string sequence){
        // Clear the current sequence.
        this.flashSequence.Clear();

        // Read the string.
        String[] parts = sequence.Split(',');

        // Check a valid number of entries - otherwise try again with ';'
        if(parts.Length == 1){
            // Without a comma the string is split on ';'; a single number still gives one entry.
            parts = sequence.Split(';');
        }

        foreach(String p in parts){
            int index = WidgetHelper.StringToInt(p);
            // Invalid indices are skipped, so the result can have fewer than two entries, which
            // stops flashing in Update.
            if((index < 0) || (index >= colours.Count)){
                UnityEngine.Debug.LogWarning("AlrotecLED::SetFlashSequence() - Index out of range.");
            } else {
                this.flashSequence.Add(index);
            }
        }
    }

    // Update the time that the LED flashes on and off.
    public void SetFlashTime(float _time){
        this.flashTime = _time;
        ApplyCurrentColour();
    }

    // Update whether the LED fades between colours (True) / flash (False).
    public void SetFlashAnimate(bool _animate){
        this.animateFlash = _animate;
        ApplyCurrentColour();
    }

    // Update an LED colour.
    public void SetColour(int index, Color32 _col){
        // Replaces or adds, then reapplies so a change to the current state's colour shows at
        // once.
        if(colours.ContainsKey(index)){
            colours[index] = _col;
        } else {
            colours.Add(index, _col);
        }
        ApplyCurrentColour();
    }
}
