/*
 * A single physics-driven character handles walking, sprinting, jumping, swimming, wall climbing
 * and death, all sharing one stamina pool. Each Update runs the checks in a fixed priority: root
 * animation, swimming, climbing, ground check, jump, then ground movement. Any check that returns
 * true ends the frame. Jump, climb, swim and the grounded flags are shared state that each check
 * reads and resets for the others. During scripted root-motion animations the Rigidbody is
 * destroyed and a new one is added afterwards, so rb always refers to the current body.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class Player : MonoBehaviour
{
    /// <summary>
    /// The first Player to run Awake claims this; later copies deactivate themselves.
    /// </summary>
    private static Player instance;

    [Header("Walk")]
    [SerializeField] float speedWalk = 1;
    [SerializeField] float speedRun = 2;
    [SerializeField] float rotationSpeed = 1;
    [SerializeField] float jumpForce = 100;
    [SerializeField] float walkableAngle = 45;
    [SerializeField] float climbingSpeed = 1;

    [Header("Water")]
    [SerializeField] bool checkWater = true;
    [SerializeField] float maxTimeInWaterSec = 30;
    [SerializeField] float swimmingSpeed = 1;

    [SerializeField] Animator animator;
    [SerializeField] RagdollController radollController;
    [SerializeField] AnimationCurvesTool animationCurves;
    [SerializeField] AudioSource musicBox;
    [SerializeField] List<AutoRotation> autoRotationList;
    [SerializeField] LayerMask walkableLayers;

    [Header("Climbing")]
    [SerializeField] Transform climbUpCastPoint;
    [SerializeField] Transform climbDownCastPoint;
    [SerializeField] LayerMask climbingLayers;
    [SerializeField] LayerMask climbingObstacleLayers;

    [SerializeField] float waterLevelY;
    [SerializeField] float swimLevelY;

    [Space]
    [SerializeField] PlayerInput input;
    [SerializeField] new Rigidbody rb;

    /// <summary>
    /// Written by GroundCheck, the swimming exit, ClimbingStart and the jump-off-wall path.
    /// </summary>
    public bool Grounded = true;

    public float GroundedOffset = -0.14f;

    public float GroundedRadius = 0.28f;

    /// <summary>
    /// Starts at 1. It only regenerates while below 1, but one frame's regeneration can push it
    /// slightly above 1. It drops below 0 while swimming or climbing, and that triggers death or
    /// letting go.
    /// </summary>
    float stamina = 1;
    /// <summary>
    /// Each collider appears at most once: it is added on contact whose normal is within 30° of up,
    /// and removed on exit.
    /// </summary>
    public List<Collider> groundColliders = new List<Collider>();

    public static Player Instance => instance;

    static InputType currentInputType;
    public static InputType CurrentInputType
    {
        get => currentInputType;
        // Switches the action map named after the enum value, and only when the value changes;
        // Instance must already be set.
        set
        {
            if (currentInputType != value)
            {
                currentInputType = value;
                Instance.input.SwitchCurrentActionMap(currentInputType.ToString());
            }
        }
    }

    public bool IsLife => !death;

    public float Stamina => stamina;

    float speed = 1;
    InputAction moveAction, jumpAction, sprintAction;

    bool death;
    bool jumpPressed;
    /// <summary>
    /// waitGroundedAnimationTimer is set to 0.25 s on landing and blocks the next jump until it
    /// runs out.
    /// </summary>
    float waitGroundedAnimationTimer, waitGroundedAnimationStartTimer;

    bool climb_up = true;
    bool climbing;

    public bool slide;
    Collider lastClimbCollider;

    /// <summary>
    /// Seconds during which sprinting and grabbing a wall are blocked; it is cleared at once when
    /// stamina rises above 0.3.
    /// </summary>
    float sprintCooldown;

    float target_idle_blend;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
    void Start()
    {
        moveAction = InputSystem.actions.FindAction("Move");
        jumpAction = InputSystem.actions.FindAction("Jump");
        sprintAction = InputSystem.actions.FindAction("Sprint");
        input.SwitchCurrentActionMap("Player");
        speed = speedWalk;

        if (CheckPoint.lastCheckPoint != null)
        {
            // Spawns at the last checkpoint when one has been recorded.
            transform.position = CheckPoint.lastCheckPoint.position;
        }
    }

    void Update()
    {
        // Movement runs only while the Player action map is active, so UI maps that switch input
        // freeze the character.
        if (input.currentActionMap.name != "Player") return;

        if (death) return;

        Vector2 moveValue = moveAction.ReadValue<Vector2>();


        if (sprintCooldown > 0)
        {
            // For example, with a 5.5 s cooldown and stamina at 0.2, it counts down each frame;
            // once stamina passes 0.3 it drops straight to 0.
            sprintCooldown = stamina > 0.3f ? 0 : sprintCooldown - Time.deltaTime;
        }

        // The order matters: each earlier state owns the frame and stops the later checks from
        // moving the character.
        if (RootAnimationCheck())
        {
            return;
        }

        if (SwimmingCheck(Time.deltaTime)) return;

        if (ClimbCheck()) return;

        GroundCheck();

        if (JumpCheck())
        {
            return;
        }

        if (moveValue != Vector2.zero && Grounded && !slide)
        {
            MusicBoxSpeed(1);

            var moveVector = CalculateWorldMoveVector_HorizontalMove(moveValue);
            var rotationTarget = Quaternion.LookRotation(new Vector3(moveVector.x, 0, moveVector.z));
            // rotationSpeed is in degrees per second.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, rotationTarget, Time.deltaTime * rotationSpeed);

            speed = Sprint() ? speedRun : speedWalk;
            // Moves along the current facing rather than the input direction, so turns curve
            // toward the target.
            transform.position += transform.forward.normalized * Time.deltaTime * speed;

            animator.SetFloat("move_blend", 0);
            animator.SetBool("move", true);

            // Sprinting drains 1/20 per second (20 s from full); walking refills 1/10 per second,
            // and standing still refills 1 per second.
            if (Sprint()) stamina -= Time.deltaTime / 20;
            else
            {
                if (stamina < 1) stamina += Time.deltaTime / 10;
            }
        }
        else
        {
            MusicBoxSpeed(0);
            if (stamina < 1) stamina += Time.deltaTime;

            animator.SetFloat("idle_blend", 0);
            animator.SetBool("move", false);
        }
    }

    void MusicBoxSpeed(float speed)
    {
    }

    /// <summary>
    /// Besides the query, this starts a 5.5 s cooldown the first time stamina is found exhausted.
    /// </summary>
    bool Sprint()
    {
        if (stamina <= 0 && sprintCooldown <= 0) sprintCooldown = 5.5f;
        return sprintAction.IsPressed() && stamina > 0 && sprintCooldown <= 0 && !slide;
    }

    /// <summary>
    /// Turns stick input into world space by rotating it by the camera's yaw measured from world
    /// +Z. For example, a camera looking along +X gives a signed angle of −90°.
    /// </summary>
    Vector3 CalculateWorldMoveVector_HorizontalMove(Vector2 moveValue)
    {
        var startVector = new Vector3(moveValue.x, 0, moveValue.y);

        var camera = Camera.main;
        var camForward2D = new Vector2(camera.transform.forward.x, camera.transform.forward.z);
        var camAngle = Vector2.SignedAngle(new Vector2(0, 1), camForward2D);
        var moveVector = startVector.RotateFromY_Deg(camAngle);
        return moveVector;
    }
    Vector3 CalculateWorldMoveVector_VerticalMove(Vector2 moveValue)
    {
        var camera = Camera.main;
        var startVector = new Vector3(moveValue.x, moveValue.y, 0);

        var camForward2D = new Vector2(camera.transform.up.x, camera.transform.up.y);
        var camAngle = Vector2.SignedAngle(new Vector2(1, 0), camForward2D);
        var moveVertical = startVector.RotateFromZ_Deg(camAngle);


        var startVectorHorizontal = new Vector3(moveValue.x, 0, moveValue.y);
        camForward2D = new Vector2(camera.transform.forward.x, camera.transform.forward.z);
        camAngle = Vector2.SignedAngle(new Vector2(0, 1), camForward2D);
        var moveHorizontal = startVectorHorizontal.RotateFromY_Deg(camAngle);

        var y = Mathf.Cos(Mathf.Deg2Rad * Vector3.Angle(moveVertical, transform.up));
        var x = Mathf.Cos(Mathf.Deg2Rad * Vector3.Angle(moveVertical, transform.right));
        var y2 = Mathf.Cos(Mathf.Deg2Rad * Vector3.Angle(moveHorizontal, transform.up));
        var x2 = Mathf.Cos(Mathf.Deg2Rad * Vector3.Angle(moveHorizontal, transform.right));

        var moveVector = transform.up * y + transform.up * y2 + transform.right * x + transform.right * x2;

        return moveVector;
    }

    /// <summary>
    /// Vertical velocity from the previous GroundCheck, used to detect the top of a jump.
    /// </summary>
    float lastY;
    void GroundCheck()
    {
        // When vertical velocity turns from rising to falling while airborne, an extra downward
        // force of 0.7 × jumpForce × mass shortens the hang time.
        if (!Grounded && rb.linearVelocity.y < 0 && lastY > 0)
        {
            rb.AddForce(Vector3.down * rb.mass * jumpForce * 0.7f);

            fallStartY = transform.position.y;
        }
        lastY = rb.linearVelocity.y;

        // The sphere (radius 0.2) starts 0.41 above the pivot and sweeps 0.30 down, so it finds
        // ground from about 0.21 down to 0.09 below the pivot.
        var check = Physics.SphereCast(transform.position + Vector3.up * 0.4f + Vector3.up * 0.01f,
            0.2f,
            Vector3.down, out var groundCastInfo, 0.30f, walkableLayers);
        if (Grounded && !check)
        {
            // When the character walks off an edge without jumping, there is a 0.5 s grace period
            // before free fall starts. When it leaves the ground during a jump, jumpState moves to
            // 2 (airborne).
            if (jumpState == 0)
            {

                ff_timer += Time.deltaTime;

                if (ff_timer < 0.5f) return;

                animator.SetBool("grounded", false);
                animator.SetBool("free_fall", true);
                Grounded = false;

                fallStartY = transform.position.y;
            }
            else
            {
                jumpState = 2;
                Grounded = false;
            }
        }
        else if (check && !Grounded)
        {
            if (animator.GetBool("free_fall") || jumpState == 2)
            {
                // Landing is accepted only when not rising, so the sweep still touching ground in
                // the first frames of a jump does not end it.
                if(rb.linearVelocity.y <= 0.001f)
                {
                    animator.SetBool("free_fall", false);
                    animator.SetBool("jump", false);
                    animator.SetBool("grounded", true);
                    waitGroundedAnimationTimer = 0.25f;
                    ff_timer = 0;
                    Grounded = true;
                    jumpState = 0;

                    StepSound();
                }
            }
        }
        else ff_timer = 0;

        if (waitGroundedAnimationTimer > 0) waitGroundedAnimationTimer -= Time.deltaTime;

        if (check)
        {
            // On ground the character slides unless at least one contact under a 0.15 sphere is
            // flatter than walkableAngle. For example, a 50° slope with the default 45 gives slide
            // = true and blocks walking.
            slide = true;

            var slopeHits = Physics.SphereCastAll(transform.position, 0.15f, Vector3.down, 0.1f, walkableLayers, QueryTriggerInteraction.Ignore);
            foreach (var slopeHit in slopeHits)
            {
                if (Vector3.Angle(Vector3.up, slopeHit.normal) < walkableAngle) slide = false;
            }
        }
        else
        {
            slide = false;
        }
    }

    float ff_timer = 0;

    /// <summary>
    /// 0 = not jumping, 1 = jump started, 2 = airborne after the ground sweep lost contact.
    /// </summary>
    int jumpState;
    float fallStartY;
    public Vector3 jumpVector;

    /// <summary>
    /// Returns true when the jump owns this frame, so Update and ClimbCheck skip their own
    /// movement.
    /// </summary>
    bool JumpCheck()
    {
        if (swimming) return false;

        Vector2 moveValue = moveAction.ReadValue<Vector2>();

        if (jumpState > 0)
        {
            // Keeps the horizontal jump direction and the speed chosen at take-off, so a sprint
            // jump stays fast.
            transform.position += jumpVector * Time.deltaTime * speed;

            if (stamina < 1) stamina += Time.deltaTime / 10;

            return true;
        }
        else
        {
            // During free fall there is no steering or walking.
            if (animator.GetBool("free_fall")) return true;

            if (jumpAction.IsPressed())
            {
                // jumpPressed requires the button to be released before the next jump; the landing
                // timer adds a 0.25 s delay.
                if (!jumpPressed && waitGroundedAnimationTimer <= 0)
                {
                    jumpPressed = true;

                    fallStartY = transform.position.y;


                    if (climbing)
                    {
                        ClimbingFinish();

                        animator.SetBool("grounded", false);
                        animator.SetBool("free_fall", true);
                        Grounded = false;

                        // Setting lastY positive makes the next GroundCheck, which sees a falling
                        // velocity, apply the extra downward force.
                        lastY = 1;
                    }
                    else
                    {
                        const float necessaryStamina = 0.05f;
                        if (stamina <= 0) return false;


                        // The jump scales with available stamina: at 0.02 the parameter is 0.4 and
                        // stamina drops to 0; at full stamina the parameter is 1 and the jump
                        // costs 0.05.
                        var stamina_force_parameter = Mathf.Min(stamina, necessaryStamina) / necessaryStamina;

                        stamina -= stamina_force_parameter * necessaryStamina;

                        var startVector = new Vector3(moveValue.x, 0f, moveValue.y);
                        var camera = Camera.main;
                        var camForward2D = new Vector2(camera.transform.forward.x, camera.transform.forward.z);
                        var camAngle = Vector2.SignedAngle(new Vector2 (0, 1), camForward2D);
                        var moveVector = startVector.RotateFromY_Deg(camAngle);

                        var rotationTarget = Quaternion.LookRotation(new Vector3(moveVector.x, 0, moveVector.z));
                        transform.rotation = Quaternion.RotateTowards(transform.rotation, rotationTarget, Time.deltaTime * rotationSpeed);

                        // The impulse runs after a 0.2 s delay via the StartTimer helper. With
                        // gravity −9.81, √39.24 ≈ 6.26, multiplied by the captured parameter and
                        // jumpForce.
                        this.StartTimer(0.2f, () =>
                        {
                            rb.AddForce(Vector3.up * Mathf.Sqrt(-4f * Physics.gravity.y) * stamina_force_parameter * jumpForce, ForceMode.VelocityChange);
                        });

                        animator.SetBool("grounded", false);
                        animator.SetBool("jump", true);

                        // With no stick input the jump goes straight up.
                        jumpVector = moveValue == Vector2.zero? Vector3.zero : transform.forward.normalized;

                        jumpState = 1;
                    }

                    return true;
                }
            }
            else if(jumpPressed)
            {
                jumpPressed = false;
            }
        }

        return false;
    }

    public bool swimming;
    bool waterJumpSound;

    /// <summary>
    /// Returns true while swimming, or on the frame swimming begins, so later checks are skipped.
    /// </summary>
    bool SwimmingCheck(float deltaTime)
    {
        var moveValue = moveAction.ReadValue<Vector2>();

        if (!checkWater) return false;

        if (swimming)
        {
            // The probe starts 0.15 above water level, 0.35 ahead, and reaches down to swimLevelY.
            // Walkable ground there starts a climb-out animation.
            if (Physics.Raycast(transform.position.ToY(waterLevelY + 0.15f) + transform.forward.normalized * 0.35f, Vector3.down, out var hit, 0.15f + waterLevelY - swimLevelY, walkableLayers)
                && Vector3.Angle(Vector3.up, hit.normal) < walkableAngle)
            {
                animator.SetFloat("idle_blend", 0);
                swimming = false;
                Grounded = true;
                // The root animation replaces the Rigidbody, which clears the Y freeze applied
                // when swimming started.
                StartRootAnimation(transform.rotation, 0, () =>
                {
                    animator.SetTrigger("climb_up");
                }, null);

                return false;
            }

            // Drains 1/maxTimeInWaterSec per second, so full stamina lasts 30 s at the default;
            // going below zero kills the character.
            stamina -= deltaTime / maxTimeInWaterSec;
            if (stamina < 0)
            {
                Death();
                return true;
            }

            if (moveValue == Vector2.zero)
            {
                animator.SetFloat("idle_blend", 4);
            }
            else
            {
                var moveVector = CalculateWorldMoveVector_HorizontalMove(moveValue);
                var rotationTarget = Quaternion.LookRotation(new Vector3(moveVector.x, 0, moveVector.z));
                transform.rotation = Quaternion.RotateTowards(transform.rotation, rotationTarget, Time.deltaTime * rotationSpeed);

                transform.position += moveVector.normalized * swimmingSpeed * Time.deltaTime;
                animator.SetFloat("idle_blend", 5);
            }

            return true;
        }
        else
        {
            if (transform.position.y < waterLevelY)
            {
                // Plays the splash once per entry, and only when falling or jumping into the
                // water.
                if (jumpState > 1 || animator.GetBool("free_fall"))
                {
                    if (!waterJumpSound) AudioManager2.main.PlayAudioInWorld("water-jump", AudioType.World, transform.position);
                    waterJumpSound = true;
                }
                else waterJumpSound = false;
            }
            else waterJumpSound = false;

            if (transform.position.y < swimLevelY)
            {
                swimming = true;

                animator.SetBool("jump", false);
                animator.SetBool("free_fall", false);
                animator.SetBool("grounded", true);

                jumpState = 0;
                jumpVector = Vector3.zero;
                slide = false;

                // Freezing Y makes the body float at the height where swimming began; horizontal
                // motion is applied to the transform directly.
                rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
                rb.Sleep();

                return true;
            }
        }

        return false;
    }

    bool RootAnimationCheck()
    {
        return rootAnimationCor != null;
    }

    /// <summary>
    /// Ends the loop in RootAnimationCoroutine; the root animation runs until something calls this.
    /// </summary>
    public void FinishSpecialAnimation()
    {
        finishSpecialAnimation = true;
    }

    Coroutine rootAnimationCor;
    bool finishSpecialAnimation;
    void StartRootAnimation(Quaternion targetRotation,float time, UnityAction startAction, UnityAction finishAction)
    {
        // Stopping a running animation skips its cleanup and finish action.
        if (rootAnimationCor != null) StopCoroutine(rootAnimationCor);
        rootAnimationCor = StartCoroutine(RootAnimationCoroutine(targetRotation, time, startAction, finishAction));
    }
    /// <summary>
    /// The Rigidbody is destroyed so physics does not fight root motion. A time of 0 leaves the
    /// rotation alone; otherwise the rotation lerps to the target, clamped once timer exceeds time.
    /// </summary>
    IEnumerator RootAnimationCoroutine(Quaternion targetRotation, float time, UnityAction startAction, UnityAction finishAction)
    {
        startAction?.Invoke();

        Destroy(rb);
        animator.applyRootMotion = true;

        var timer = 0f;
        var startRot = transform.rotation;

        while(!finishSpecialAnimation)
        {
            timer += Time.deltaTime;
            if(time != 0) transform.rotation = Quaternion.Lerp(startRot, targetRotation, timer / time);

            yield return new WaitForEndOfFrame();
        }

        if(time != 0) transform.rotation = targetRotation;


        animator.applyRootMotion = false;
        // The new body gets only the rotation freeze and is handed to the ragdoll so both refer to
        // the same Rigidbody.
        rb = gameObject.AddComponent<Rigidbody>();
        rb.constraints = RigidbodyConstraints.FreezeRotation;
        radollController.mainRB = rb;
        animator.SetFloat("idle_blend", 0f);

        finishSpecialAnimation = false;
        finishAction?.Invoke();
        rootAnimationCor = null;
    }

    /// <summary>
    /// Guarded so repeated triggers do nothing; the ragdoll is enabled and the active scene reloads
    /// 3 s later.
    /// </summary>
    void Death()
    {
        if (death) return;

        death = true;
        radollController.ActivateRagdoll(false);
        this.StartTimer(3, () =>
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        });
    }
    private void OnCollisionEnter(Collision collision)
    {
        // Parents to whatever was touched, so moving objects carry the character along.
        transform.SetParent(collision.collider.transform);

        if (HasCollision(collision)) return;

        for (int i = 0; i < collision.contacts.Length; i++)
        {
            if (Vector3.Angle(collision.contacts[i].normal, Vector3.up) < 30)
            {
                groundColliders.Add(collision.collider);
                return;
            }
        }
    }
    private void OnCollisionExit(Collision collision)
    {
        // Unparents only when leaving the current parent; removal also prunes destroyed (null)
        // entries.
        if (transform.parent == collision.collider.transform) transform.SetParent(null);
        RemoveCollision(collision);
    }

    bool HasCollision(Collision collision)
    {
        for (int i = 0; i < groundColliders.Count; i++) if (groundColliders[i] == collision.collider) return true;

        return false;
    }
    void RemoveCollision(Collision collision)
    {
        for (int i = groundColliders.Count - 1; i >= 0; i--) if (groundColliders[i] == collision.collider || groundColliders[i] == null) groundColliders.RemoveAt(i);
    }

    /// <summary>
    /// Returns how much the tracked curve changes over this frame within the current loop of layer
    /// 0. For example, clip length 2, speed 1, normalizedTime 3.25 and deltaTime 0.02 give t0 =
    /// 0.25 and t1 = 0.26. A state speed of 0 gives an infinite length and a change of 0.
    /// </summary>
    float DeltaCurrentAnimatorState(string id, float deltaTime)
    {
        AnimatorStateInfo st = animator.GetCurrentAnimatorStateInfo(0);
        var d = animationCurves.GetDataByID(id);
        float l = d.clip.length / st.speed;
        float t0 = st.normalizedTime - (int)st.normalizedTime;
        float t1 = t0 + deltaTime / l;
        return d.curve.Evaluate(t1) - d.curve.Evaluate(t0);
    }

    bool ClimbCheck()
    {
        var moveValue = moveAction.ReadValue<Vector2>();

        if (climbing)
        {
            // Sleeping every frame keeps the body fixed on the wall.
            rb.Sleep();

            if (JumpCheck())
            {
                ClimbingFinish();
                return true;
            }

            if (moveValue == Vector2.zero)
            {
                animator.SetFloat("climb_speed", 0);
                // Hanging still drains 1/100 per second; moving drains 1/20 per second. Running
                // out while moving also sets a 3 s cooldown that blocks grabbing again at once.
                stamina -= Time.deltaTime / 100;

                if (stamina < 0)
                {
                    ClimbingFinish();
                    return false;
                }

                return true;
            }

            stamina -= Time.deltaTime / 20;
            if (stamina < 0)
            {
                sprintCooldown = 3.00f;
                ClimbingFinish();
                return false;
            }


            var mv = new Vector3(moveValue.x, 0, moveValue.y);
            mv = mv.normalized;

            // Step sizes follow the animation curves, so the body moves in step with the
            // animation.
            var ddY = DeltaCurrentAnimatorState("climb_y", Time.deltaTime);
            var ddX = DeltaCurrentAnimatorState("climb_x", Time.deltaTime);


            Vector3 newTarget;
            if (mv.z >= 0)
            {
                climb_up = true;

                // Upward moves probe from the upper cast point, downward moves from the body
                // position.
                var defPos = climbUpCastPoint.position;
                var xMove = defPos + transform.right.normalized * mv.x * climbingSpeed * ddX;
                newTarget = xMove + transform.up.normalized * mv.z * climbingSpeed * ddY;
            }
            else
            {
                climb_up = false;
                Vector3 upPoint = transform.position;

                var xMove = upPoint + transform.right.normalized * mv.x * climbingSpeed * ddX;
                newTarget = xMove + transform.up.normalized * mv.z * climbingSpeed * ddY;
            }

            // Looks up to 1.5 ahead for a climbable surface. An obstacle in front of it stops
            // movement but keeps the character climbing.
            if (Physics.Raycast(newTarget, transform.forward, out var hit, 1.50f, climbingLayers))
            {
                if(Physics.Raycast(newTarget, transform.forward, out var obstacleHit, Vector3.Distance(hit.point, newTarget), climbingObstacleLayers))
                {
                    animator.SetFloat("climb_speed", 0);
                    return true;
                }
                
                // A surface within 15° of horizontal and closer than 0.26 counts as a ledge top
                // and starts the climb-onto-top animation.
                if(Vector3.Angle(hit.normal, Vector3.up) < 15 && Vector3.Distance(hit.point, newTarget) < 0.26f)
                {
                    ClimbingFinish(false);

                    StartRootAnimation(transform.rotation, 0, () =>
                    {
                        animator.SetFloat("climb_idle_blend", 1.00f);
                        animator.SetBool("climb_on_top", true);
                    }, null);

                    return true;
                }


                // Turns toward the wall at 100° per second.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(-hit.normal), Time.deltaTime * 100);

                var dDist = Vector3.Distance(newTarget, hit.point);
                if (dDist < 0.20f)
                {
                    // Keeps a 0.2 gap from the wall: at 0.15 the body is pushed 0.05 outward along
                    // the normal.
                    transform.position = transform.position + hit.normal.normalized * (0.2f - Vector3.Distance(newTarget, hit.point));
                }


                if (mv.z >= 0)
                {
                    if(mv.z == 0)
                    {
                        // The blend is 2 for up, 1–3 for sideways, and 4–6 for downward moves
                        // around 5.
                        animator.SetFloat("climb_idle_blend", 2 + Mathf.Sign(mv.x));
                    }
                    else
                    {
                        animator.SetFloat("climb_idle_blend", 2 + mv.x);
                    }
                    animator.SetFloat("climb_speed", 1);
                }
                else
                {
                    animator.SetFloat("climb_idle_blend", 5 + mv.x);
                    animator.SetFloat("climb_speed", 1);
                }

                lastClimbCollider = hit.collider;

                return true;
            }
            else
            {
                animator.SetFloat("climb_speed", 0);

                return true;
            }
        }
        else
        {
            // Wall grabs are blocked during the cooldown and without stick input.
            if (sprintCooldown > 0) return false;

            if (moveValue == Vector2.zero)
            {
                return false;
            }

            var moveHorizontal = CalculateWorldMoveVector_HorizontalMove(moveValue);

            // A climbable surface within 1 of the upper cast point in the move direction starts
            // climbing immediately, facing the wall.
            if (Physics.Raycast(climbUpCastPoint.position, moveHorizontal, out var hit, 1f, climbingLayers))
            {
                if (Physics.Raycast(climbUpCastPoint.position, moveHorizontal, out var obstacleHit, Vector3.Distance(hit.point, climbUpCastPoint.position), climbingObstacleLayers))
                {
                    return false;
                }

                ClimbingStart(hit.collider);

                transform.rotation = Quaternion.LookRotation(-hit.normal);

                return true;
            }


            // Climbing down over an edge needs solid footing and a climbable face within 0.3.
            // Obstacles below the feet or along the ray cancel it. Otherwise a 1.5 s root
            // animation turns the character to the wall, then climbing starts.
            if (Grounded && Physics.Raycast(climbDownCastPoint.position, climbDownCastPoint.forward, out hit, 0.3f, climbingLayers))
            {
                if (Physics.Raycast(transform.position + Vector3.up * 0.10f, Vector3.down, out var obstacleHit, Vector3.Distance(transform.position, climbDownCastPoint.position), climbingObstacleLayers))
                {
                    return false;
                }

                if (Physics.Raycast(climbDownCastPoint.position, climbDownCastPoint.forward, out obstacleHit, Vector3.Distance(hit.point, climbDownCastPoint.position), climbingObstacleLayers))
                {
                    return false;
                }

                StartRootAnimation(Quaternion.LookRotation(-hit.normal), 1.50f, () =>
                {
                    animator.SetFloat("climb_idle_blend", 1.00f);
                    animator.SetBool("climb", true);
                    animator.SetBool("climb_down", true);
                }, () =>
                {
                    ClimbingStart(hit.collider);
                    animator.SetBool("climb_down", false);
                });

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Any jump in progress is cancelled and treated as landed, so the jump logic stops moving the
    /// body.
    /// </summary>
    void ClimbingStart(Collider climbCollider)
    {
        climbing = true;

        animator.SetBool("free_fall", false);
        animator.SetFloat("climb_speed", 1);
        animator.SetFloat("climb_blend", 0);
        animator.SetBool("climb", true);
        animator.SetFloat("climb_idle_blend", 2);
        animator.SetBool("climb_on_top", false);

        lastClimbCollider = climbCollider;

        if (jumpState > 0)
        {
            jumpState = 0;
            animator.SetBool("jump", false);
            animator.SetBool("grounded", true);
            Grounded = true;
        }

        rb.Sleep();
        animator.applyRootMotion = true;
    }

    /// <summary>
    /// Copies the current climb blend into climb_blend and restores an upright, yaw-only rotation.
    /// Callers pass false when a root animation takes over right away and needs root motion kept
    /// on.
    /// </summary>
    void ClimbingFinish(bool deactivateRootMotion = true)
    {
        climbing = false;

        animator.SetFloat("climb_blend", animator.GetFloat("climb_idle_blend"));
        animator.SetBool("climb", false);
        animator.SetFloat("climb_idle_blend", 2);


        rb.constraints = RigidbodyConstraints.FreezeRotation;

        transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
        if(deactivateRootMotion) animator.applyRootMotion = false;
    }

    public void StepSound()
    {
        if (AudioManager2.main == null) return;

        // Steps below waterLevelY play the wet variant, but only when water checks are on.
        if (checkWater && transform.position.y < waterLevelY)
        {
            AudioManager2.main.PlayAudioInWorld("step-water-1", AudioType.World, transform.position);
            return;
        }

        AudioManager2.main.PlayAudioInWorld("step-1", AudioType.World, transform.position);
    }
    public void SwimmingSound()
    {
        AudioManager2.main.PlayAudioInWorld("swim-1", AudioType.World, transform.position);
    }
    public void ClimbSound()
    {
        AudioManager2.main.PlayAudioInWorld("climb-1", AudioType.World, transform.position);
    }

    [Header("Camera")]
    public new CinemachineInputAxisController cameraInput;
    public Vector2 cameraInputMultiplierMinMax;
    /// <summary>
    /// percent picks a sensitivity between the min and max (Mathf.Lerp clamps it to 0–1). For
    /// example, min 0.5, max 2 and percent 0.5 give 1.25, so X gain is 62.5 and Y gain is −31.25
    /// (inverted and halved).
    /// </summary>
    public void SetupCameraSettings(float percent)
    {
        var controllers = cameraInput.Controllers;

        for (int i = 0; i < controllers.Count; i++)
        {
            if (controllers[i].Name == "Look Orbit X")
            {
                controllers[i].Input.Gain = 50 * Mathf.Lerp(cameraInputMultiplierMinMax.x, cameraInputMultiplierMinMax.y, percent);
            }

            if (controllers[i].Name == "Look Orbit Y")
            {
                controllers[i].Input.Gain = -25 * Mathf.Lerp(cameraInputMultiplierMinMax.x, cameraInputMultiplierMinMax.y, percent);
            }
        }
    }
}
