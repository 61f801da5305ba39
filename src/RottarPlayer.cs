/*
 * Controls the jumping ball through its state field, which the core also watches and sets. A jump
 * applies an upward impulse, drops the ring the ball stood on and asks the core for a new ring.
 * While the ball is in JUMP, a downward ray catches a landing on the way down (back to IDLE) and
 * an upward ray catches a hit on the way up (DEAD). Every change to IDLE triggers the next jump
 * after dealyTime seconds.
 */
using System;
using DarkTonic.MasterAudio;
using UniRx;
using UnityEngine;

public class RottarPlayer : MonoBehaviour
{
    public Rigidbody rig;

    public float jumpPower = 5f;

    public Animator anim;

    public Collider col;

    /// <summary>
    /// The core sets IDLE here to start play and ALIVE to revive the ball after a continue.
    /// </summary>
    public STATE state;

    public GameObject startPoint;

    public float checkDownLength = 1f;

    public float checkUpLength = 1f;

    public LayerMask groundLayer;

    public LayerMask hitLayer;

    public GameObject deadEffect;

    public Renderer playerMesh;

    public RottarMapBase currentMap;

    public RottarCore core;

    public GameObject jumpEffect;

    public GameObject shockWaveEffect;

    public float dealyTime = 1f;

    /// <summary>
    /// The ring hit on death. Retry resets it.
    /// </summary>
    RottarMapBase deadMap;

    // Use this for initialization
    void Start()
    {
        //落ちるアニメーション
        MainThreadDispatcher.UpdateAsObservable().Where(x => state == STATE.JUMP).Where(x => rig.velocity.y < 0).Subscribe(x =>
        {
            var ry = new Ray(startPoint.transform.position, Vector3.down);
            // A landing is only detected while the ball is falling. The ring under it becomes
            // currentMap, so the next Jump can drop that ring.
            if (Physics.Raycast(ry, out var hit, checkDownLength, groundLayer))
            {
                var tmpRot = hit.collider.gameObject.GetComponentInParent<RottarMapBase>();
                if (tmpRot != null)
                {
                    currentMap = tmpRot;
                }

                state = STATE.IDLE;
                anim.CrossFade("Idle", 0.2f);
                // Turns the collider back on, since Jump disabled it.
                col.enabled = true;
            }

        }).AddTo(gameObject);

        //のぼるアニメーション
        MainThreadDispatcher.UpdateAsObservable().Where(x => state == STATE.JUMP).Where(x => rig.velocity.y > 0).Subscribe(x =>
        {
            var ry = new Ray(startPoint.transform.position, Vector3.up);
            // Hitting a hitLayer segment while rising kills the ball and records that ring for
            // Retry and the core's revive.
            if (Physics.Raycast(ry, out var hit, checkUpLength, hitLayer))
            {
                var tmpRot = hit.collider.gameObject.GetComponentInParent<RottarMapBase>();
                Debug.Log("tmpRot=" + tmpRot);
                deadMap = tmpRot;
                currentMap = deadMap;
                state = STATE.DEAD;

                var be = GameObject.Instantiate(deadEffect, deadEffect.transform.parent);
                be.transform.position = deadEffect.transform.position;
                be.SetActive(true);


               

                playerMesh.enabled = false;
                // Kinematic freezes the body where it died until Retry clears the flag.
                rig.isKinematic = true;
            }

        }).AddTo(gameObject);

        this.ObserveEveryValueChanged(x => state).Where(x => x == STATE.ALIVE).Subscribe(x =>
        {
            // Shows the mesh again, which was hidden on death.
            playerMesh.enabled = true;
        }).AddTo(gameObject);

        //time
        this.ObserveEveryValueChanged(x => state).SelectMany(x => Observable.Return(x).Delay(TimeSpan.FromSeconds(x == STATE.IDLE ? dealyTime : 0))).Subscribe(x =>
        {
            // x is the state at the time of the change, not the current state, so a landing always
            // leads to a jump after the delay. Only landings wait; sounds play at the change.
            if (x == STATE.IDLE)
            {
              
                Jump();

            }
            else if (x == STATE.JUMP)
            {
                MasterAudio.PlaySound3DAtTransform("jump" , this.gameObject.transform);
            }
            else if (x == STATE.DEAD)
            {
                MasterAudio.PlaySound3DAtTransform("dead" , this.gameObject.transform);
                MasterAudio.PlaySound3DAtTransform("damageVoice" , this.gameObject.transform);
            }
        }).AddTo(gameObject);
    }

    [Sirenix.OdinInspector.Button("Jump")]
    public void Jump()
    {
        // Clearing the velocity first makes every jump reach the same height whatever motion came
        // before.
        rig.velocity = Vector3.zero;
        rig.AddForce(transform.up * jumpPower, ForceMode.Impulse);
        state = STATE.JUMP;

        col.enabled = false;
        anim.CrossFade("Jump", 0.2f);
        // currentMap must not be null here, because the ring left behind falls and the core then
        // creates the next one above.
        currentMap.Fall();
        currentMap = null;
        core.Create();

    }

    public void Retry()
    {
        state = STATE.IDLE;
        rig.isKinematic = false;
        // The collider was disabled by the jump that ended in death; without it the body falls through the ring.
        col.enabled = true;

        // Puts the ring's segments back to local Y 0 and active before the ball lands again.
        this.deadMap.Reset();

    }


    public enum STATE
    {
        IDLE, JUMP, DEAD, WAIT,ALIVE
    }
}
