/*
 * Shows branching NPC dialog in speech bubbles and saves its progress. DialogBranch forms a tree
 * of lines, a reputation change, an answer label and child branches. DialogGenerator walks that
 * tree in the Dialog coroutine, which StartDialog launches and StopDialog halts. Number keys read
 * in Update set the chosen branch and the pressed flag the coroutine waits on. dialogNum and
 * currentDialog record where the conversation stands, so Save and Load can resume it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Cinemachine;

[System.Serializable]
public class DialogBranch {
    [Multiline]
    public List<string> dialog;

    [Header("Post Dialog")]
    public bool doAction;
    /// <summary>
    /// Added to the player's reputation each time the Dialog loop starts this branch.
    /// </summary>
    public int rep;

    public string answer = "Answer";
    [Header("Dialog")]
    public bool usePlayerInput = true;
    public List<DialogBranch> branches = new List<DialogBranch>();
}

public class DialogGenerator : ObjectPos {
    [Header("Temporary Data")]

    public int dialogNum;
    public int selected;

    [HideInInspector]
    public DialogBranch currentDialog;

    public DialogBranch dialog;

    GameObject speechBubble;

    [Header("Other Data")]

    public GameObject speechBubblePrefab;

    public Vector3 offset = new Vector3(0, 1, 0);

    public bool talkOnStart;
    public bool useTrigger;

    public bool destroyOnEndDialog;

    public DialogGenerator next;

    public UnityEvent action;

    bool pressed;

    public IEnumerator runningDialog;

    public void Start() {
        // With the base's instantiated flag set and loaded clear while GameManager is loading, the
        // object removes itself before doing anything else.
        if (instantiated && GameManager.control.loading && !loaded) {
            Destroy(gameObject);
            return;
        }

        // A loaded object keeps the branch restored by Load; otherwise it begins at the root.
        if (!loaded)
            currentDialog = dialog;

        if (talkOnStart)
            StartDialog(dialog);

        base.Start();
    }

    public void StartDialog(DialogBranch dialogToUse) {
        GameManager.gui.UpdateCamera(2);
        GameManager.gui.cameras[2].Follow = transform;
        dialogNum = 0;
        GameManager.control.talkingToNpc = true;
        currentDialog = dialogToUse;

        runningDialog = Dialog();
        StartCoroutine(runningDialog);
    }

    public void StopDialog(bool resetCamera = true) {
        if (resetCamera)
            GameManager.gui.UpdateCamera(GameManager.control.player.GetComponent<Player2D>().aiming ? 1 : 0);
        if (runningDialog != null)
            StopCoroutine(runningDialog);
        GameManager.control.talkingToNpc = false;
        if (speechBubble != null) {
            speechBubble.transform.GetChild(0).GetComponent<Animator>().SetTrigger("Fade Out");
            Destroy(speechBubble, 5f);
        }
    }

    void Update() {
        // Keys 1 to 4 pick a branch only if that many exist, and set pressed, which releases the
        // wait in Dialog.
        if (Input.GetKeyDown("1") && currentDialog.branches.Count >= 1) {
            selected = 0;
            pressed = true;
        } else if (Input.GetKeyDown("2") && currentDialog.branches.Count >= 2) {
            selected = 1;
            pressed = true;
        } else if (Input.GetKeyDown("3") && currentDialog.branches.Count >= 3) {
            selected = 2;
            pressed = true;
        } else if (Input.GetKeyDown("4") && currentDialog.branches.Count >= 4) {
            selected = 3;
            pressed = true;
        }

        if (speechBubble != null) {
            // Copying the parent's lossy scale into the bubble cancels a flip. With this object at
            // scale (-1, 1, 1), the bubble's world scale becomes (1, 1, 1), so its text is not
            // mirrored.
            Vector3 scale = transform.lossyScale;
            speechBubble.transform.localScale = scale;
        }
    }

    public IEnumerator Dialog() {
        bool talk = true;

        while (talk) {

            GameManager.control.playerData.reputation += currentDialog.rep;

            for (int i = dialogNum; i < currentDialog.dialog.Count; i++) {

                dialogNum = i;
                speechBubble = Instantiate(speechBubblePrefab, transform.position + offset, transform.rotation, transform);
                TMPro.TextMeshProUGUI text = speechBubble.GetComponent<SpeechBubble>().text;
                text.text = currentDialog.dialog[i];
                if (i != currentDialog.dialog.Count - 1) {
                    // Lines before the last stay up for 0.1 seconds per character plus one second.
                    // A 20-character line shows for 3 seconds, then fades and is destroyed five
                    // seconds later.
                    yield return new WaitForSeconds((0.1f * currentDialog.dialog[i].Length) + 1f);
                    speechBubble.transform.GetChild(0).GetComponent<Animator>().SetTrigger("Fade Out");
                    Destroy(speechBubble, 5f);
                } else {
                    if (currentDialog.branches.Count <= 0 && !currentDialog.usePlayerInput) {
                        yield return new WaitForSeconds((0.1f * currentDialog.dialog[i].Length) + 1f);
                        speechBubble.transform.GetChild(0).GetComponent<Animator>().SetTrigger("Fade Out");
                        Destroy(speechBubble, 5f);
                    } else {
                        // When answers or input follow, the last bubble stays up and only the
                        // reading time is waited.
                        yield return new WaitForSeconds(0.1f * currentDialog.dialog[i].Length);
                    }
                }

                // Cleared after each line, so a key pressed while lines are showing does not
                // choose an answer early.
                pressed = false;

            }

            if (currentDialog.usePlayerInput) {
                if (currentDialog.branches.Count > 0) {
                    List<string> names = new List<string>();

                    foreach (DialogBranch i in currentDialog.branches) {
                        names.Add(i.answer);
                    }

                    GameManager.gui.OpenDialogAnswers(names);

                    yield return new WaitUntil(() => pressed);

                    if (currentDialog.doAction)
                        action.Invoke();

                    DialogBranch branch = currentDialog.branches[selected];
                    currentDialog.branches.Remove(branch);
                    currentDialog = branch;
                    dialogNum = 0;
                    GameManager.gui.CloseDialogAnswers();
                    pressed = false;
                } else {
                    if (currentDialog.doAction)
                        action.Invoke();
                    talk = false;
                }

                speechBubble.transform.GetChild(0).GetComponent<Animator>().SetTrigger("Fade Out");
                Destroy(speechBubble, 5f);

            } else {
                if (currentDialog.doAction)
                    action.Invoke();
                // Without player input the conversation passes to next, which must be assigned.
                // This generator then advances to its first branch for the next time it talks.
                next.StartDialog(next.currentDialog);
                if (currentDialog.branches.Count > 0) {
                    currentDialog = currentDialog.branches[0];
                    dialogNum = 0;
                }
                talk = false;
                StopDialog(false);
            }
        }

        // Destroy is deferred to the end of the frame, so the save and StopDialog below still run.
        if (destroyOnEndDialog) {
            Destroy(gameObject);
        }

        Debug.Log("Started save from end of dialog");
        GameManager.control.Save(false);

        StopDialog();
    }

    void OnTriggerEnter2D(Collider2D collision) {
        if (useTrigger && collision.tag == "Player") {
            StartDialog(dialog);
        }
    }

    void OnTriggerExit2D(Collider2D collision) {
        if (useTrigger && collision.tag == "Player") {
            if (destroyOnEndDialog) {
                Destroy(gameObject);
            }
            StopDialog();
        }
    }

    public new void Load(ObjectData dataToUse) {
        DialogData dialogData = (DialogData)dataToUse;
        dialogNum = dialogData.dialogNum;
        currentDialog = dialogData.currentDialog;

        base.Load(dataToUse);
    }

    /// <summary>
    /// Adds the sibling index, line position, current branch and id to the record built by the base
    /// class.
    /// </summary>
    public override ObjectData Save(ObjectData dataToUse) {
        DialogData dialogData = (DialogData)base.Save(dataToUse);

        dialogData.index = transform.GetSiblingIndex();
        dialogData.dialogNum = dialogNum;
        dialogData.currentDialog = currentDialog;

        dialogData.id = id;

        return dialogData;
    }

}
