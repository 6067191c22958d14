/*
 * Runs a computer-controlled hurricane on top of HurcUpdate's speed, size and contact state. Awake
 * seeds starting values and a random name. Start creates a screen-space name label, registers the
 * object in MainManager's hurcList, picks a texture and parents the object to the west or east
 * earth half by its x position, then starts a coroutine that re-rolls a wander direction. Each
 * frame, Update chases or flees the local player when near, wraps and clamps position, moves,
 * turns the contacts gathered by the trigger callbacks into wind-speed changes, and retunes
 * particles. Reaching the lowest wind speed hides the hurricane and destroys it a second later,
 * and OnDestroy removes its label and list entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class RobotUpdate : HurcUpdate
{
	private bool isHunting;

	public string robotName
	{
		get;
		set;
	}

	public float robotSensitivity
	{
		get;
		set;
	}

	public float robotMaxSpeedScale
	{
		get;
		set;
	}

	// Awake is called when the script instance is being loaded.
	void Awake ()
	{
        rotateSpeed = HURC_MAX_RSPEED;
        moveSpeed = HURC_MAX_MSPEED;
        moveSpeedScale = 0;

        psuTimestamp = 0.0F;
        lastScaleX = HURC_MIN_SIZE;

        moveDirection = Vector3.zero;
        windSpeed = HURC_WINDS_MIN + Random.Range(0.0f, 0.1f);

        isGameOver = false;

        rotateDirection = Vector3.up;

        needSlowdown = false;
        slowdownPos = Vector3.zero;

        netPosition = Vector3.zero;
        netScaleX = 0;
        isFirstNetUpdate = true;

        isHunting = false;
        isFighting = true;

        // The name is drawn from HurcNameSet.NAMES; online it is wrapped in '#' characters.
        robotName = HurcNameSet.NAMES[Random.Range(0, HurcNameSet.NAMES.Length)];
		if (!PhotonNetwork.offlineMode)
		{
			robotName = "#" + robotName + "#";
		}
        // This is the detection radius in world units that Update compares with the distance to
        // the local player.
        robotSensitivity = Random.Range(5.0F, 16.0F);
        robotMaxSpeedScale = 0.8F;
        GetComponent<Renderer>().sortingOrder = Random.Range(555555, 666666);
        GetComponent<Renderer>().sortingLayerName = "Hurricane";
    }

    // Start is called just before any of the Update methods is called the first time.
    void Start ()
    {
        mainManager = Camera.main.GetComponent<MainManager>();

        earthWest = GameObject.Find("/earth_west");
        earthEast = GameObject.Find("/earth_east");

        labelName = Instantiate(preLabelName, Vector3.zero, Quaternion.identity).transform;
        labelName.SetParent(GameObject.Find("/MainCanvas/Name_layer").transform, false);

        Vector3 pos = transform.position;
        pos.z += 0.56F;
        Vector2 pos2d = Camera.main.WorldToScreenPoint(pos);
        labelName.position = pos2d;
        myColor = ColorHSV.GetRandomColor(Random.Range(0.0F, 359.0F), 200.0F / 255.0F, 220.0F / 255.0F);

        labelName.GetComponent<Text>().color = myColor;
        labelName.GetComponent<Text>().text = robotName;

        mainManager.hurcList.Add(gameObject);

        wavePS = transform.GetChild(0).GetComponent<ParticleSystem>();

        // The integer Random.Range excludes its upper bound, so this picks textures "hur_2" to
        // "hur_6".
        hurcNO = Random.Range(2, 7);
        GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", Resources.Load<Texture>("hur_" + hurcNO));

        // A north-start hurricane gets a vertically flipped texture and spins the opposite way.
        if (isInitNorth)
        {
            GetComponent<MeshRenderer>().materials[0].SetTextureScale("_MainTex", new Vector2(1.0F, -1.0F));
            rotateDirection = Vector3.down;
        }
        else
        {
            GetComponent<MeshRenderer>().materials[0].SetTextureScale("_MainTex", new Vector2(1.0F, 1.0F));
            rotateDirection = Vector3.up;
        }

        initPosX = transform.position.x;
        // Passing false to SetParent keeps the local values, so initPosX has the same sign as the
        // new parent's half and Update can detect a crossing of x = 0.
        transform.SetParent(initPosX < 0 ? mainManager.earthWest.transform : mainManager.earthEast.transform, false);

        ParticleSystem.EmissionModule wavePSE = wavePS.emission;
        wavePSE.enabled = true;

        // The direction is not normalized: each horizontal component lies in [-1, 1].
        moveDirection = new Vector3(Random.Range(-1.0F, 1.0F), 0.0F, Random.Range(-1.0F, 1.0F));
        moveSpeedScale = Random.Range(0.0F, 1.0F);
        StartCoroutine(autoMove());
    }

    /// <summary>
    /// Every 5–20 seconds this re-rolls wander direction and speed, but skips the roll while
    /// hunting so Update's chase direction is kept.
    /// </summary>
    IEnumerator autoMove()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(5.0f, 20.0F));
            if (!isHunting)
            {
                moveDirection = new Vector3(Random.Range(-1.0F, 1.0F), 0.0F, Random.Range(-1.0F, 1.0F));
                moveSpeedScale = Random.Range(0.0F, 1.0F);
            }
        }
    }

    // Update is called once per frame
    void Update ()
    {
        if (isGameOver)
            return;

        // Hunting needs a local player that is not using its hide skill; otherwise the robot keeps
        // wandering.
        if (mainManager.mineHurc != null && !mainManager.mineHurc.GetComponent<HurcUpdate>().isSkillHide)
        {
            float distance = Vector3.Distance(transform.position, mainManager.mineHurc.transform.position);

            if (distance < robotSensitivity)
            {
                // Within 1.6 units the direction is left unchanged, though the robot still counts
                // as hunting.
                if (distance > 1.6F)
                {
                    Vector3 dirV3 = mainManager.mineHurc.transform.position - transform.position;
                    float dirLength = dirV3.magnitude;
                    // A robot with more wind speed moves straight toward the player; with equal or
                    // less it moves straight away.
                    if (windSpeed > mainManager.mineHurc.GetComponent<HurcUpdate>().windSpeed)
                    {
                        moveDirection = dirV3 / dirLength;
                    }
                    else
                    {
                        moveDirection = (dirV3 / dirLength) * (-1.0F);
                    }
                    // The speed scale is rolled between 0.5 and robotMaxSpeedScale only when a
                    // hunt starts, not every frame.
                    if (!isHunting)
                    {
                        moveSpeedScale = Random.Range(0.5f, robotMaxSpeedScale);
                    }
                }

                isHunting = true;
            }
            else
            {
                isHunting = false;
            }
        }
        else
        {
            isHunting = false;
        }

        // update move
        Vector3 tmpLP = transform.localPosition;
        if (Mathf.Abs(tmpLP.x) > MainManager.HalfEarthWidth)
        {
            // Crossing one x edge wraps to the other by the overshoot: with half-width W, x =
            // -(W+0.3) becomes W-0.3.
            tmpLP.x = tmpLP.x < 0 ? MainManager.HalfEarthWidth - (Mathf.Abs(tmpLP.x) - MainManager.HalfEarthWidth) : -MainManager.HalfEarthWidth + (Mathf.Abs(tmpLP.x) - MainManager.HalfEarthWidth);
            transform.localPosition = tmpLP;
        }
        if (Mathf.Abs(tmpLP.z) > MainManager.LimitEarthHeight)
        {
            // The z axis does not wrap; it is clamped to ±LimitEarthHeight.
            tmpLP.z = tmpLP.z < 0 ? -MainManager.LimitEarthHeight : MainManager.LimitEarthHeight;
            transform.localPosition = tmpLP;
        }

        // When local x changes sign, the robot moves to the other earth half, and initPosX is
        // updated so the check flips direction.
        if (initPosX < 0)
        {
            if (transform.localPosition.x >= 0)
            {
                transform.SetParent(mainManager.earthEast.transform, false);
                initPosX = transform.localPosition.x;
            }
        }
        else
        {
            if (transform.localPosition.x < 0)
            {
                transform.SetParent(mainManager.earthWest.transform, false);
                initPosX = transform.localPosition.x;
            }
        }

        if (moveSpeedScale > 0)
        {
            // The move is not multiplied by deltaTime, so the step is per frame. slowdownPos
            // records a glide target one scale-length ahead, which is used only if the speed scale
            // later reaches zero.
            transform.Translate(moveDirection * moveSpeedScale * moveSpeed, Space.World);
            slowdownPos = transform.localPosition + moveDirection * (1 * moveSpeedScale);
            if (Mathf.Abs(slowdownPos.x) <= MainManager.HalfEarthWidth)
            {
                needSlowdown = true;
            }
            else
            {
                needSlowdown = false;
            }
        }
        else if (needSlowdown)
        {
            // With no speed scale, the robot glides toward slowdownPos, covering a moveSpeed
            // fraction of the gap each frame, until V3Equal reports arrival.
            transform.localPosition = Vector3.Lerp(transform.localPosition, slowdownPos, moveSpeed);
            if (V3Equal(transform.localPosition, slowdownPos))
            {
                needSlowdown = false;
            }
        }

        // Contact effects add up each frame. Each cloud adds 0.008, land subtracts 0.006 once
        // however many land contacts there are, and each live hurricane adds or subtracts
        // 0.1×max(speed/100, 1). For example, a robot at 150 touching one at 120 gains
        // 0.1×max(1.2, 1) = 0.12, and equal speeds change nothing.
        if (objList.Count > 0)
        {
            float speedAdd = 0;
            bool isContactLand = true;
            for (int i = 0; i < objList.Count; i++)
            {
                GameObject tmpObj = (GameObject) objList[i];
                if (tmpObj != null)
                {
                    if (tmpObj.tag == "TAG_CLOUD")
                    {
                        speedAdd += 0.008F;
                    }
                    else if (tmpObj.tag == "TAG_HURC")
                    {
                        HurcUpdate tmpHU = tmpObj.GetComponent<HurcUpdate>();

                        if (tmpHU.windSpeed > HURC_WINDS_GONE)
                        {
                            if (windSpeed > tmpHU.windSpeed)
                            {
                                speedAdd += 0.1F * Mathf.Max(tmpHU.windSpeed / 100, 1);
                            }
                            else if (windSpeed < tmpHU.windSpeed)
                            {
                                speedAdd -= 0.1F * Mathf.Max(windSpeed / 100, 1);
                            }
                        }
                        else
                        {
                            // Spent hurricanes and destroyed objects are removed, and i is stepped
                            // back so the next entry is not skipped.
                            objList.RemoveAt(i);
                            i--;
                        }
                    }
                    else if (tmpObj.tag == "TAG_LAND" && isContactLand)
                    {
                        speedAdd -= 0.006F;
                        isContactLand = false;
                    }
                }
                else
                {
                    objList.RemoveAt(i);
                    i--;
                }
            }

            addWindSpeed(speedAdd);
        }

        transform.Rotate(rotateDirection * rotateSpeed * Time.deltaTime);

        // update particle every 1 sec
        psuTimestamp += Time.deltaTime;
        // The timer resets only when the scale has changed, so once past one second the check runs
        // every frame until the size moves.
        if (psuTimestamp > 1.0F)
        {
            if (lastScaleX != transform.localScale.x)
            {
                if (windSpeed <= HURC_WINDS_OVER)
                {
                    // Size is normalized across MIN_SIZE..OVER_SIZE, giving a multiplier from 1 to
                    // 3. At the midpoint the multiplier is 2: start speed 0.8, size 6–8, 40
                    // particles, rate 24, radius 0.8.
                    float tmpScale = (transform.localScale.x - HURC_MIN_SIZE) / (HURC_OVER_SIZE - HURC_MIN_SIZE);
                    float tmpMultiplier = 1 + 2 * tmpScale;
                    ParticleSystem.MainModule psMain = wavePS.main;
                    psMain.startSpeed = 0.4F * tmpMultiplier;
                    ParticleSystem.MinMaxCurve tmpMMC = psMain.startSize;
                    tmpMMC.constantMin = 3.0F * tmpMultiplier;
                    tmpMMC.constantMax = 4.0F * tmpMultiplier;
                    psMain.startSize = tmpMMC;
                    psMain.maxParticles = (int) (20 * tmpMultiplier);
                    ParticleSystem.EmissionModule psEmission = wavePS.emission;
                    psEmission.rateOverTime = 12 * tmpMultiplier;
                    ParticleSystem.ShapeModule psShape = wavePS.shape;
                    psShape.radius = 0.4F * tmpMultiplier;
                }
                else
                {
                    // Above the over threshold the multiplier runs from 3 to 5 and the particle
                    // cap is held at 60.
                    float tmpScale = (transform.localScale.x - HURC_OVER_SIZE) / (HURC_MAX_SIZE - HURC_OVER_SIZE);
                    float tmpMultiplier = 3 + 2.0F * tmpScale;
                    ParticleSystem.MainModule psMain = wavePS.main;
                    psMain.startSpeed = 0.4F * tmpMultiplier;
                    ParticleSystem.MinMaxCurve tmpMMC = psMain.startSize;
                    tmpMMC.constantMin = 3.0F * tmpMultiplier;
                    tmpMMC.constantMax = 4.0F * tmpMultiplier;
                    psMain.startSize = tmpMMC;
                    psMain.maxParticles = 60;
                    ParticleSystem.EmissionModule psEmission = wavePS.emission;
                    psEmission.rateOverTime = 12 * tmpMultiplier;
                    ParticleSystem.ShapeModule psShape = wavePS.shape;
                    psShape.radius = 0.4F * tmpMultiplier;
                }

                lastScaleX = transform.localScale.x;
                
                psuTimestamp = 0.0F;
            }
        }

        // The label is lifted 0.56 units in z, then projected to screen space every frame.
        Vector3 pos = transform.position;
        pos.z += 0.56F;
        Vector2 pos2d = Camera.main.WorldToScreenPoint(pos);
        labelName.position = pos2d;
    }

    // OnDestroy is called when the MonoBehaviour will be destroyed.
    void OnDestroy()
    {
        if (labelName && labelName.gameObject != null)
        {
            Destroy(labelName.gameObject);
        }
        if (mainManager != null)
        {
            mainManager.hurcList.Remove(gameObject);
        }
    }

    /// <summary>
    /// Applies a speed change. The new speed is clamped to [GONE, MAX]; at MAX the method returns
    /// without resizing, and at GONE it ends the game. Otherwise value maps linearly onto size,
    /// rotation and move-speed changes for the segment the new speed falls in. For example, a value
    /// equal to WINDS_OVER−WINDS_MIN grows the size by OVER_SIZE−MIN_SIZE. A step that crosses
    /// WINDS_OVER is applied wholly at the upper segment's rate.
    /// </summary>
    public void addWindSpeed(float value)
    {
        windSpeed = Mathf.Min(windSpeed + value, HURC_WINDS_MAX);
        windSpeed = Mathf.Max(windSpeed, HURC_WINDS_GONE);

        if (windSpeed >= HURC_WINDS_MAX)
            return;

        if (windSpeed <= HURC_WINDS_GONE)
        {
            playerGameOver();
            return;
        }

        if (windSpeed <= HURC_WINDS_OVER)
        {
            float scale = value / (HURC_WINDS_OVER - HURC_WINDS_MIN);

            float tmpScale = scale * (HURC_OVER_SIZE - HURC_MIN_SIZE) + transform.localScale.x;
            transform.localScale = new Vector3(tmpScale, 1.0F, tmpScale);

            rotateSpeed -= scale * (HURC_MAX_RSPEED - HURC_OVER_RSPEED);
            moveSpeed -= scale * (HURC_MAX_MSPEED - HURC_OVER_MSPEED);
        }
        else
        {
            float scale = value / (HURC_WINDS_MAX - HURC_WINDS_OVER);

            float tmpScale = scale * (HURC_MAX_SIZE - HURC_OVER_SIZE) + transform.localScale.x;
            transform.localScale = new Vector3(tmpScale, 1.0F, tmpScale);

            rotateSpeed -= scale * (HURC_OVER_RSPEED - HURC_MIN_RSPEED);
            moveSpeed -= scale * (HURC_OVER_MSPEED - HURC_MIN_MSPEED);
        }
    }

    /// <summary>
    /// isGameOver stops Update. The mesh and wave emission are turned off and the second child's
    /// particle system plays. Destruction after one second then runs OnDestroy's cleanup.
    /// </summary>
    void playerGameOver()
    {
        isGameOver = true;
        GetComponent<MeshRenderer>().enabled = false;
        ParticleSystem.EmissionModule wavePSE = wavePS.emission;
        wavePSE.enabled = false;
        transform.GetChild(1).GetComponent<ParticleSystem>().Play();
        StartCoroutine(needDestroy());
    }

    IEnumerator needDestroy()
    {
        yield return new WaitForSeconds(1.0F);
        Destroy(gameObject);
    }

    /// <summary>
    /// Sets an absolute speed, capped at MAX but with no lower clamp, and derives size and speeds
    /// from where it sits in its segment. A speed midway between MIN and OVER gives scale 0.5, so
    /// the size is halfway from MIN_SIZE to OVER_SIZE; netScaleX keeps that size.
    /// </summary>
    public void setWindSpeed(float winds)
    {
        windSpeed = Mathf.Min(winds, HURC_WINDS_MAX);
        if (windSpeed <= HURC_WINDS_OVER)
        {
            float scale = (windSpeed - HURC_WINDS_MIN) / (HURC_WINDS_OVER - HURC_WINDS_MIN);
            netScaleX = scale * (HURC_OVER_SIZE - HURC_MIN_SIZE) + HURC_MIN_SIZE;
            transform.localScale = new Vector3(netScaleX, 1.0F, netScaleX);

            rotateSpeed = HURC_MAX_RSPEED - scale * (HURC_MAX_RSPEED - HURC_OVER_RSPEED);
            moveSpeed = HURC_MAX_MSPEED - scale * (HURC_MAX_MSPEED - HURC_OVER_MSPEED);
        }
        else
        {
            float scale = (windSpeed - HURC_WINDS_OVER) / (HURC_WINDS_MAX - HURC_WINDS_OVER);
            netScaleX = scale * (HURC_MAX_SIZE - HURC_OVER_SIZE) + HURC_OVER_SIZE;
            transform.localScale = new Vector3(netScaleX, 1.0F, netScaleX);

            rotateSpeed = HURC_OVER_RSPEED - scale * (HURC_OVER_RSPEED - HURC_MIN_RSPEED);
            moveSpeed = HURC_OVER_MSPEED - scale * (HURC_OVER_MSPEED - HURC_MIN_MSPEED);
        }
    }

    /// <summary>
    /// Only cloud, hurricane and land contacts are tracked in objList, the list Update reads for
    /// speed changes.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "TAG_CLOUD" || other.gameObject.tag == "TAG_HURC" || other.gameObject.tag == "TAG_LAND")
        {
            objList.Add(other.gameObject);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "TAG_CLOUD" || other.gameObject.tag == "TAG_HURC" || other.gameObject.tag == "TAG_LAND")
        {
            objList.Remove(other.gameObject);
        }
    }

    void OnTriggerStay(Collider other)
    {

    }
}
