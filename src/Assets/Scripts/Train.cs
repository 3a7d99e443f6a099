/*
 * Moves a train of wagon objects around a closed spline track and rates the track's layout.
 * SetComputer samples the spline once per unit of length into trackPoints, stored in the train's
 * local space, and parks the wagons on those samples. Each frame, Update advances the lead
 * position with a simple energy rule. Speed grows going down and shrinks climbing, is clamped at
 * zero and has MinSpeed added on top. Update then places every wagon between two neighbouring
 * samples. PlaySounds reacts to the resulting speed and height state, SetPaused and Restart return
 * the wagons to the start, and SweepCoasterOnce combines a pass over the spline's control points
 * with a fixed-step replay of trackPoints to produce layout statistics.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Sound;
using UnityEngine;

public class Train : MonoBehaviour
{
    public const float potentialEnergyGain = 10f;
    /// <summary>
    /// Divides each height change before it is subtracted from the speed; at 1, climbing one unit
    /// costs exactly one unit of speed and dropping one unit adds one.
    /// </summary>
    public const float kineticEnergyGain = 1f;


    /// <summary>
    /// Angle in degrees between world up and the last wagon's forward vector above which the scream
    /// starts; 130 means the wagon points more than 40 degrees below horizontal.
    /// </summary>
    private const float DROP_ANGLE_SOUND = 130;
    /// <summary>
    /// Speed at which the rail sound reaches volume 1; volume is currentSpeed divided by this, so a
    /// speed of 15 plays at 0.5.
    /// </summary>
    private const float MAX_SPEED_VOLUME = 30;
    /// <summary>
    /// One track sample taken at a whole unit of spline distance and held in the train's local
    /// space; orientation and normal become the forward and up of Quaternion.LookRotation when a
    /// wagon is placed.
    /// </summary>
    public struct TrackPoint
    {
        public Vector3 position;
        public Vector3 orientation;
        public Vector3 normal;

        public TrackPoint(Vector3 position, Vector3 direction, Vector3 norm)
        {
            this.position = position;
            this.orientation = direction;
            this.normal = norm;
        }
    }
    /// <summary>
    /// Per-frame motion state of the lead wagon; currentSpeed is the extra speed on top of
    /// MinSpeed, not the full speed, and previousSpeed lets PlaySounds detect starting and
    /// stopping.
    /// </summary>
    public struct SpeedVariables
    {
        public float currentHeight;
        public float previousHeight;
        public float currentPotentialEnergy;
        public float currentKineticEnergy;
        public float currentSpeed;
        public float previousSpeed;
    }

    /// <summary>
    /// Result of SweepCoasterOnce; completed stays false when there is no spline or it is not
    /// closed, and airTime receives a count of airtime points rather than seconds.
    /// </summary>
    public struct TrackLayoutParameters
    {
        public bool completed;

        public float length;
        public float duration;
        public float minSpeed;
        public float maxSpeed;
        public float averageSpeed;
        public float minBanking;
        public float maxBanking;
        public float averageBanking;
        public int drops;
        public float airTime;
        public float minHeight;
        public float maxHeight;
        public float averageHeight;
    }

    /// <summary>
    /// Default length of the wagons array.
    /// </summary>
    protected static int MaxAmountOfWagons = 3;

    /// <summary>
    /// Lead wagon position along trackPoints in index units; the whole part picks the sample and
    /// the fractional part is the blend toward the next sample.
    /// </summary>
    public float wagonPos = 0;

    /// <summary>
    /// Gap between consecutive wagons in track-point units; wagon i starts at index (int)(spacing *
    /// i), so 4.5 puts wagons at samples 0, 4 and 9.
    /// </summary>
    public float spacing = 4.5f;
    public float deltaOffsetTolastUpdate = 0;
    public GameObject[] wagons = new GameObject[MaxAmountOfWagons];
    protected Dreamteck.Splines.SplineComputer computer;
    protected GameObject parkEntity;


    protected float currentTime = 0;
    /// <summary>
    /// SweepCoasterOnce multiplies the air and drop thresholds by a height scale of 3.3333, so 3
    /// becomes a 10-unit rise for airtime and MinDistanceForDrop 2 becomes a 6.67-unit fall for a
    /// drop; the horizontal limit of 8 is used unscaled.
    /// </summary>
    protected int MinDistanceForAir = 3;
    protected int MinDistanceHorizontalForAir = 8;
    protected float MinDistanceForDrop = 2f;

    protected double startPercent = 0;
    protected bool paused = false;
    /// <summary>
    /// Floor speed added to currentSpeed everywhere, so the train keeps moving at this rate even
    /// when the energy rule clamps to zero; SetTrainParameters overwrites it per coaster type.
    /// </summary>
    private float MinSpeed = 10;

    private SpeedVariables speedVariables = new SpeedVariables();
    private AudioSource railSound;
    private AudioSource screamSound;
    private float nextTime;

    /// <summary>
    /// Control-point indices that SweepCoasterOnce counts as airtime regardless of shape; rebuilt
    /// from specialty pieces on every sweep.
    /// </summary>
    private List<int> forcedAirTimeIndexes = new List<int>();
    /// <summary>
    /// Track samples one unit of spline distance apart, filled by SetComputer and indexed by
    /// Update, Restart and SweepCoasterOnce.
    /// </summary>
    protected List<TrackPoint> trackPoints = new List<TrackPoint>();

    /// <summary>
    /// Creates two positional audio sources attached to the last wagon, so wagons must be assigned
    /// before Start runs; both fade linearly to silence at 100 units with Doppler off, and only the
    /// rail source loops.
    /// </summary>
    private void Start()
    {
        railSound = SoundManager.Instance.AddSfxObject(true);
        railSound.transform.SetParent(wagons[wagons.Length - 1].transform);
        railSound.transform.localPosition = Vector3.zero;
        railSound.spatialBlend = 1;
        railSound.rolloffMode = AudioRolloffMode.Linear;
        railSound.maxDistance = 100;
        railSound.dopplerLevel = 0;
        railSound.loop = true;

        screamSound = SoundManager.Instance.AddSfxObject(true);
        screamSound.transform.SetParent(wagons[wagons.Length - 1].transform);
        screamSound.transform.localPosition = Vector3.zero;
        screamSound.spatialBlend = 1;
        screamSound.rolloffMode = AudioRolloffMode.Linear;
        screamSound.maxDistance = 100;
        screamSound.dopplerLevel = 0;
    }

    /// <summary>
    /// Binds the train to a spline and builds trackPoints: one sample at distance 0, then one per
    /// whole unit up to the floor of the length, so a track 120.7 long gives 121 samples. Sampling
    /// uses the lead wagon's follower. Each wagon's own follower is then pointed at the spline and
    /// disabled, so wagon placement comes from trackPoints, and the lead wagon's height seeds the
    /// speed state.
    /// </summary>
    public void SetComputer(Dreamteck.Splines.SplineComputer computer)
    {
        this.computer = computer;
        Dreamteck.Splines.SplineFollower follower = wagons[0].GetComponentInChildren<Dreamteck.Splines.SplineFollower>();

        double startPoint = 0;

        float length = computer.CalculateLength(startPoint, 1, 1, null);

        // Holds worldToLocalMatrix, converting spline samples from world space into the train's
        // local space; Update reverses this with localToWorldMatrix.
        Matrix4x4 trackLocalToWorldMatrix = this.transform.worldToLocalMatrix;

        if (follower != null)
        {
            follower.computer = computer;
            follower.SetPercent(0);
            follower.Restart();
            Dreamteck.Splines.SplineResult result = computer.Evaluate(0);

            // Positions go in with w = 1 so the translation applies, while direction and normal
            // convert implicitly to Vector4 with w = 0 and are only rotated and scaled.
            TrackPoint startTrackPoint = new TrackPoint(trackLocalToWorldMatrix * result.position.toVector4(1),
                                                       trackLocalToWorldMatrix * result.direction,
                                                       trackLocalToWorldMatrix * result.normal);
            trackPoints.Add(startTrackPoint);


            // i counts units of distance along the spline; SetDistance moves the follower there
            // and followResult is read back as the sample.
            for (int i = 1; i <= length; i++)
            {
                follower.SetDistance(i);
                TrackPoint trackPoint = new TrackPoint(trackLocalToWorldMatrix * follower.followResult.position.toVector4(1),
                                                       trackLocalToWorldMatrix * follower.followResult.direction,
                                                       trackLocalToWorldMatrix * follower.followResult.normal);
                trackPoints.Add(trackPoint);
            }
        }

        follower.SetPercent(0);
        follower.Restart();

        startPercent = computer.Project(computer.GetPoint(1).position, 4);

        Dreamteck.Splines.SplineResult splineResult = computer.Evaluate(startPercent);

        for (int i = 0; i < wagons.Length; i++)
        {
            if (wagons[i] != null)
            {
                Dreamteck.Splines.SplineFollower wagonFollower = wagons[i].GetComponentInChildren<Dreamteck.Splines.SplineFollower>();
                if (wagonFollower != null)
                {
                    wagonFollower.computer = computer;
                    // Automatic following is switched off and the follow speed zeroed only for a
                    // non-zero length; the follower is disabled either way.
                    if (length != 0)
                    {
                        wagonFollower.autoFollow = false;
                        wagonFollower.updateMethod = Dreamteck.Splines.SplineUser.UpdateMethod.Update;
                        wagonFollower.followSpeed = 0;
                    }
                    wagonFollower.enabled = false;
                }
                wagons[i].transform.position = trackPoints[(int)(spacing * i)].position;

                if (i == 0)
                {
                    wagonPos = 0;
                }
                if (i == 0)
                {
                    // Seeding both heights with the lead wagon's height means the first Update
                    // sees no height change.
                    speedVariables.currentHeight = wagons[i].transform.position.y;
                    speedVariables.previousHeight = wagons[i].transform.position.y;
                }
            }
        }
    }

    public void SetTrainParameters(CoasterTypeEnum coasterType)
    {
        MinSpeed = Evrivik.RCTM.Database.CoasterDatabase.CoasterLimitationsDatabase[coasterType].minSpeed;
    }

    /// <summary>
    /// Removes every assigned wagon and then the train itself; the one-argument Destroy calls
    /// resolve to Unity's Object.Destroy, not this method.
    /// </summary>
    public void Destroy()
    {
        for (int i = 0; i < wagons.Length; i++)
        {
            if (wagons[i] != null)
            {
                Destroy(wagons[i].gameObject);
            }
        }
        Destroy(this.gameObject);
    }

    public void Awake()
    {
        speedVariables.currentHeight = 0;
        speedVariables.previousHeight = 0;
        speedVariables.currentPotentialEnergy = 0;
        speedVariables.currentSpeed = 0;
        speedVariables.previousSpeed = 0;
        this.currentTime = Time.time;
    }

    /// <summary>
    /// Advances the train one frame once SetComputer has run; while paused, only currentTime is
    /// refreshed. The lead wagon's height change since the last frame is subtracted from
    /// currentSpeed and clamped at zero. Climbing 0.4 units from speed 3 leaves 2.6, and dropping
    /// 0.4 gives 3.4. Each wagon then steps along trackPoints by (MinSpeed + currentSpeed) * dt and
    /// is placed between two samples. PlaySounds runs last so it sees this frame's speed and
    /// heights.
    /// </summary>
    public void Update()
    {
        if (computer == null)
        {
            return;
        }
        float time = Time.time;
        float dt = Time.deltaTime;
        this.currentTime = time;
        if (paused)
        {
            return;
        }
        speedVariables.previousHeight = speedVariables.currentHeight;
        // Uses the local height, matching the local space that trackPoints are stored in.
        speedVariables.currentHeight = wagons[0].transform.localPosition.y;
        Matrix4x4 trackLocalToWorldMatrix = this.transform.localToWorldMatrix;

        float deltaHeight = speedVariables.currentHeight - speedVariables.previousHeight;

        float currentTotalEnergy = speedVariables.currentSpeed - deltaHeight / kineticEnergyGain;

        currentTotalEnergy = System.Math.Max(0, currentTotalEnergy);


        speedVariables.previousSpeed = speedVariables.currentSpeed;
        speedVariables.currentSpeed = currentTotalEnergy;

        for (int i = 0; i < wagons.Length; i++)
        {
            if (wagons[i] != null)
            {
                // Full speed in track-point units per second; with MinSpeed 10 and no extra speed,
                // the wagons advance 10 samples per second.
                float speed = MinSpeed + speedVariables.currentSpeed;

                float delta = wagonPos + spacing * i + (speed) * dt;
                int previousPosition = (int)delta;
                // Fractional part of delta used as the blend: 37.25 gives previousPosition 37 and
                // 37.25 % 37 = 0.25. Below 1 the remainder is skipped and the blend is 0, avoiding
                // a modulo by zero.
                float normalizedDelta = previousPosition != 0 ? delta % previousPosition : previousPosition;

                if (i == 0)
                {
                    wagonPos = delta;
                }

                // Past the last sample the index wraps once by the sample count, keeping the loop
                // closed; only the lead wagon writes the wrapped value back into wagonPos.
                if (previousPosition >= trackPoints.Count)
                {
                    previousPosition -= trackPoints.Count;
                    if (i == 0)
                    {
                        wagonPos = previousPosition + normalizedDelta;
                    }
                }



                // While the lead wagon is on the first ten samples, the extra speed and heights
                // are cleared, so that stretch is crossed at MinSpeed alone and PlaySounds sees
                // the speed fall to zero there.
                if (i == 0 && previousPosition < 10)
                {
                    speedVariables.currentHeight = 0;
                    speedVariables.previousHeight = 0;
                    speedVariables.currentPotentialEnergy = 0;
                    speedVariables.currentSpeed = 0;
                }

                int nextPosition;
                // The sample after the last one is index 0, since the track is closed.
                if (previousPosition + 1 >= trackPoints.Count)
                {
                    nextPosition = previousPosition + 1 - trackPoints.Count;
                }
                else
                {
                    nextPosition = previousPosition + 1;
                }

                // Samples are converted back to world space with this frame's transform, so moving
                // the train object moves the whole ride.
                Vector3 p1 = trackLocalToWorldMatrix * trackPoints[previousPosition].position.toVector4(1);
                Vector3 n1 = trackLocalToWorldMatrix * trackPoints[previousPosition].normal;
                Vector3 d1 = trackLocalToWorldMatrix * trackPoints[previousPosition].orientation;

                Vector3 p2 = trackLocalToWorldMatrix * trackPoints[nextPosition].position.toVector4(1);
                Vector3 n2 = trackLocalToWorldMatrix * trackPoints[nextPosition].normal;
                Vector3 d2 = trackLocalToWorldMatrix * trackPoints[nextPosition].orientation;


                // Position is a straight lerp and rotation a slerp between the two samples'
                // forward/up frames, both by the same fraction.
                Vector3 position = p1 + (p2 - p1) * normalizedDelta;
                Quaternion q1 = Quaternion.LookRotation(d1, n1);
                Quaternion q2 = Quaternion.LookRotation(d2, n2);
                Quaternion rot = Quaternion.Slerp(q1, q2, normalizedDelta);

                wagons[i].transform.position = position;
                wagons[i].transform.rotation = rot;

            }
        }
        PlaySounds();
    }

    /// <summary>
    /// Rates the layout in two passes. The first walks control points from
    /// CoasterEditor.NonEditableNodesIndex up to the one before last, collecting height and
    /// absolute banking ranges and means, drops and airtime points. The second replays the ride on
    /// trackPoints in fixed 0.1-second steps with Update's energy rule to get speed range, mean and
    /// duration. Returns completed = false without statistics when there is no spline or it is not
    /// closed.
    /// </summary>
    public TrackLayoutParameters SweepCoasterOnce(ParkEntity entity)
    {
        SpecialtyPiecesContainer specialtyPiecesContainer = null;
        if (entity != null)
        {
            specialtyPiecesContainer = entity.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
        }
        forcedAirTimeIndexes.Clear();
        if (specialtyPiecesContainer != null)
        {
            int number = specialtyPiecesContainer.Pieces.Count;
            for (int i = 0; i < number; i++)
            {
                // A forceAirTime of -1 or less means no forced airtime; otherwise it is an offset
                // from the piece's StartIndex, so offset 2 on a piece starting at 40 forces point
                // 42.
                int airTime = CardDatabase.GetSpecialtyPieceData(specialtyPiecesContainer.Pieces[i].GetSpecialtyPieceData().identificationName).forceAirTime;
                if (airTime > -1)
                {
                    forcedAirTimeIndexes.Add(airTime + specialtyPiecesContainer.Pieces[i].StartIndex);
                }
            }
        }

        TrackLayoutParameters trackLayoutParameters = new TrackLayoutParameters();
        trackLayoutParameters.completed = false;
        if (computer == null)
        {
            return trackLayoutParameters;
        }

        if (!computer.isClosed)
        {
            return trackLayoutParameters;
        }

        Dreamteck.Splines.SplinePoint[] points = computer.GetPoints();
        int pointsLength = points.Length;

        float length = computer.CalculateLength(0, 1, 1, null);

        float minHeight = float.MaxValue;
        float maxHeight = float.MinValue;
        float averageHeight = 0;

        int airCount = 0;
        int dropCount = 0;

        float minBanking = float.MaxValue;
        float maxBanking = float.MinValue;
        float averageBanking = 0;

        bool possibleDrop = false;

        float heightScale = 3.3333333f;
        float minDistanceForDropping = heightScale * MinDistanceForDrop;
        float minDistanceForAirtime = heightScale * MinDistanceForAir;

        for (int i = CoasterEditor.NonEditableNodesIndex; i < pointsLength - 1; i++)
        {
            Dreamteck.Splines.SplinePoint point = points[i];

            Vector3 position = point.position;
            averageHeight += position.y;

            if (point.position.y < minHeight)
            {
                minHeight = position.y;
            }
            else if (point.position.y > maxHeight)
            {
                maxHeight = position.y;
            }


            // Neighbour tests start one point after the first sampled index, so points[i - 1]
            // refers to a sampled predecessor.
            if (i > CoasterEditor.NonEditableNodesIndex)
            {
                Vector3 previousPosition = points[i - 1].position;
                Vector3 nextPosition = points[i + 1].position;
                // -Vector3.one marks a missing second neighbour when i + 2 would reach the last
                // point, and isAirPositive then skips its two-step test.
                Vector3 next2Position = i + 2 >= pointsLength - 1 ? -Vector3.one : points[i + 2].position;
                Vector3 previous2Position = points[i - 2].position;

                // Forced points count as airtime whenever they sit below the highest point seen so
                // far, without any shape test.
                if (forcedAirTimeIndexes.Contains(i))
                {
                    if (position.y < maxHeight)
                    {
                        airCount++;
                    }
                }
                else
                {
                    // These are full 3D distances to each neighbour, compared with the unscaled
                    // limit of 8.
                    float horizontalDeltaPositive = Vector3.Distance(position, nextPosition);
                    float horizontalDeltaNegative = Vector3.Distance(position, previousPosition);

                    // A side passes when the point is more than 10 units above that neighbour, or
                    // when it is level with or above it, more than 10 units above the point two
                    // away, and no further than 8 units from the neighbour. Both sides must pass;
                    // heights 20, 32, 21 make the middle point airtime by the first test.
                    bool isAirNegative = position.y > previousPosition.y + minDistanceForAirtime ||
                                        (position.y >= previousPosition.y && position.y > previous2Position.y + minDistanceForAirtime && horizontalDeltaNegative <= MinDistanceHorizontalForAir);
                    bool isAirPositive = position.y > nextPosition.y + minDistanceForAirtime ||
                                        (next2Position != -Vector3.one && position.y >= nextPosition.y && position.y > next2Position.y + minDistanceForAirtime && horizontalDeltaPositive <= MinDistanceHorizontalForAir);

                    // Only points below the running maximum can count, so a point that is the
                    // highest so far never does.
                    if (position.y < maxHeight)
                    {
                        if (isAirPositive && isAirNegative)
                        {
                            airCount++;
                        }
                    }
                }

                // A drop starts when a point is more than 6.67 units below its predecessor and
                // ends at the first point at or above its predecessor, so one long descent counts
                // once; heights 40, 30, 20, 22 give one drop, cleared at 22.
                if (!possibleDrop && position.y + minDistanceForDropping < previousPosition.y)
                {
                    dropCount++;
                    possibleDrop = true;
                }
                else if (possibleDrop && previousPosition.y <= position.y)
                {
                    possibleDrop = false;
                }
            }

            // Banking is the magnitude of the angle CoasterTools derives from the point's normal
            // and the spline tangent at that position.
            Vector3 slope = CoasterTools.ComputeTangentVectorInPosition(computer, position);
            float angle = CoasterTools.ComputeAngleOfPoint(point.normal, slope);

            float angleValue = System.Math.Abs(angle);
            averageBanking += angleValue;

            if (System.Math.Abs(angle) < minBanking)
            {
                minBanking = angleValue;
            }
            else if (System.Math.Abs(angle) > maxBanking)
            {
                maxBanking = angleValue;
            }
        }

        // Averages divide by the number of points the loop sampled, (pointsLength - 1) -
        // NonEditableNodesIndex.
        averageHeight /= pointsLength <= CoasterEditor.NonEditableNodesIndex + 1 ? points[0].position.y : (pointsLength - 1) - CoasterEditor.NonEditableNodesIndex;
        averageBanking /= pointsLength <= CoasterEditor.NonEditableNodesIndex + 1 ? 0 : (pointsLength - 1) - CoasterEditor.NonEditableNodesIndex;


        int trackPointIndex = 0;
        int count = trackPoints.Count;

        float deltaPerUpdate = 0.1f;

        // Needs trackPoints from SetComputer; both height trackers start at the first sample, so
        // the first step applies no height change.
        float previousHeight = trackPoints[0].position.y;

        float previousHeightProjection = trackPoints[0].position.y;

        float previousSpeed = 0;
        float currentSpeed = 0;
        float trainDuration = 0;
        int trainIndex = 0;

        float minSpeed = float.MaxValue;
        float maxSpeed = float.MinValue;
        float averageSpeed = 0;

        Matrix4x4 localToWorldMatrix = this.transform.localToWorldMatrix;

        float wagonPos = 0;

        // Each step moves the local wagonPos by (MinSpeed + currentSpeed) * 0.1 and jumps to that
        // sample, ending once it passes the last one; with MinSpeed 10 and no extra speed, each
        // step advances one sample.
        while (trackPointIndex < count)
        {
            // previousSpeed holds the position before this step, not a speed.
            previousSpeed = wagonPos;
            int nextPosition;
            if (trackPointIndex + 1 >= trackPoints.Count)
            {
                nextPosition = trackPointIndex + 1 - trackPoints.Count;
            }
            else
            {
                nextPosition = trackPointIndex + 1;
            }

            Vector3 p1 = localToWorldMatrix * trackPoints[trackPointIndex].position.toVector4(1);
            Vector3 p2 = localToWorldMatrix * trackPoints[nextPosition].position.toVector4(1);

            // The height change applied here is between the two previously visited samples, one
            // step behind the current sample.
            float heightProjection = previousHeightProjection - previousHeight;
            previousHeight = previousHeightProjection;
            previousHeightProjection = p1.y;

            float currentTotalEnergy = currentSpeed - heightProjection / kineticEnergyGain;

            currentTotalEnergy = System.Math.Max(0, currentTotalEnergy);

            currentSpeed = currentTotalEnergy;

            // Every step after the first adds 0.1 seconds, so 200 steps give a duration of 19.9
            // seconds.
            if (wagonPos != 0)
            {
                trainDuration += deltaPerUpdate;
            }
            trainIndex++;

            // Speed statistics include MinSpeed, giving the full speed as in Update; trainIndex
            // counts steps for the mean.
            averageSpeed += (MinSpeed + currentSpeed);

            if ((MinSpeed + currentSpeed) < minSpeed)
            {
                minSpeed = (MinSpeed + currentSpeed);
            }
            else if ((MinSpeed + currentSpeed) > maxSpeed)
            {
                maxSpeed = (MinSpeed + currentSpeed);
            }

            float speed = ((MinSpeed + currentSpeed) * deltaPerUpdate);

            wagonPos = previousSpeed + speed;

            trackPointIndex = (int)wagonPos;
        }

        if (trainIndex != 0)
        {
            averageSpeed /= trainIndex;
        }

        trackLayoutParameters.airTime = airCount;
        trackLayoutParameters.minBanking = minBanking;
        trackLayoutParameters.maxBanking = maxBanking;
        trackLayoutParameters.averageBanking = averageBanking;
        trackLayoutParameters.minHeight = minHeight;
        trackLayoutParameters.maxHeight = maxHeight;
        trackLayoutParameters.averageHeight = averageHeight;
        trackLayoutParameters.minSpeed = minSpeed;
        trackLayoutParameters.maxSpeed = maxSpeed;
        trackLayoutParameters.averageSpeed = averageSpeed;
        trackLayoutParameters.drops = dropCount;
        trackLayoutParameters.duration = trainDuration;
        trackLayoutParameters.length = length;
        trackLayoutParameters.completed = true;

        return trackLayoutParameters;
    }

    /// <summary>
    /// Drives both sources from the extra speed only. When it falls to zero the rail sound stops,
    /// and if the lead wagon is rising the chain lift plays at full volume. When it leaves zero the
    /// friction loop restarts, wooden if the lead wagon's name contains "Wood" and metallic
    /// otherwise; in between, volume follows speed.
    /// </summary>
    private void PlaySounds()
    {
        if (speedVariables.currentSpeed == 0)
        {
            if (speedVariables.previousSpeed != 0)
            {
                railSound.Stop();
                railSound.volume = 1;
                if (speedVariables.currentHeight > speedVariables.previousHeight)
                {
                    railSound.clip = SoundManager.Instance.SoundBank.ChainLift;
                    railSound.Play();
                }
            }
        }
        else
        {
            if (speedVariables.previousSpeed == 0)
            {
                railSound.Stop();
                railSound.clip = wagons[0].name.Contains("Wood") ? SoundManager.Instance.SoundBank.WoodenFriction : SoundManager.Instance.SoundBank.MetallicFriction;
                railSound.Play();
            }
            else
            {
                railSound.volume = speedVariables.currentSpeed / MAX_SPEED_VOLUME;
            }

            // The scream starts only when the last wagon faces more than 40 degrees below
            // horizontal and it is not already playing.
            if (Vector3.Angle(Vector3.up, screamSound.transform.forward) > DROP_ANGLE_SOUND && !screamSound.isPlaying)
            {

                screamSound.clip = SoundManager.Instance.SoundBank.Scream;

                screamSound.Play();
            }
        }
    }

    /// <summary>
    /// Puts each wagon back on sample (int)(spacing * i) in world space, facing along the track
    /// there, and clears wagonPos and the speed state so the next Update starts from rest.
    /// </summary>
    protected void Restart()
    {
        Matrix4x4 localToWorldMatrix = this.transform.localToWorldMatrix;

        wagonPos = 0;
        for (int i = 0; i < wagons.Length; i++)
        {
            if (wagons[i] != null)
            {
                Vector3 position = localToWorldMatrix * trackPoints[(int)(spacing * i)].position.toVector4(1);
                Vector3 normal = localToWorldMatrix * trackPoints[(int)(spacing * i)].normal;
                Vector3 orientation = localToWorldMatrix * trackPoints[(int)(spacing * i)].orientation;
                Quaternion rot = Quaternion.LookRotation(orientation, normal);
                wagons[i].transform.position = position;
                wagons[i].transform.rotation = rot;
            }
        }

        speedVariables.currentHeight = wagons[0].transform.position.y;
        speedVariables.previousHeight = wagons[0].transform.position.y;
        speedVariables.currentPotentialEnergy = 0;
        speedVariables.currentSpeed = 0;
    }

    /// <summary>
    /// Restarts the train only when the paused state actually changes, then hides every child mesh
    /// while paused and shows them again on resume; the flag is written last.
    /// </summary>
    public void SetPaused(bool isPaused = true)
    {
        if (this.paused != isPaused)
        {
            Restart();
        }

        foreach (MeshRenderer meshRenderer in gameObject.GetComponentsInChildren<MeshRenderer>())
        {
            if (meshRenderer != null)
            {
                meshRenderer.enabled = !isPaused;
            }
        }

        this.paused = isPaused;
    }
}
