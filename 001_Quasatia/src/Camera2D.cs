/*
 * Maintains a 2D camera whose state is kept in simulation units and exposed in display units
 * through ConvertUnits. Setters and tracking set a target position, rotation and zoom. Update
 * eases the current values toward those targets, applies screen shake and calls SetView. SetView
 * rebuilds the sim-unit view matrix used for screen/world conversion, plus a display-unit
 * transform, each with three parallax variants. MoveCamera and RotateCamera skip the easing by
 * moving current and target together, and the projection is fixed at construction from the given
 * screen size.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Quasatia
{
    public class Camera2D
    {

        /// <summary>
        /// Passed to MathHelper.SmoothStep each Update; with weight 3t²−2t³, 0.1 closes about 2.8%
        /// of the remaining zoom gap per call.
        /// </summary>
        public float TargetZoomSpeed = 0.1f;
        private const float _minZoom = 0.002f;
        private const float _maxZoom = 20f;

        /// <summary>
        /// Static, so every camera instance uses the device passed to the most recently constructed
        /// one.
        /// </summary>
        private static GraphicsDevice _graphics;

        public Vector2 _currentPosition;
        private float _currentRotation;
        public float _currentZoom;
        private float _targetZoom;

        /// <summary>
        /// When _minPosition equals _maxPosition (both zero after ResetCamera), position clamping
        /// is turned off.
        /// </summary>
        private Vector2 _maxPosition;

        private float _maxRotation;

        private Vector2 _minPosition;

        private float _minRotation;

        private bool _positionTracking;
        public Matrix _projection;

        private bool _rotationTracking;

        private Vector2 _targetPosition;

        private float _targetRotation;

        private Vector2 _trackingPosition;
        /// <summary>
        /// Zero disables the limit; otherwise Update keeps the current Y at least the tracked Y
        /// minus this value.
        /// </summary>
        public float MaxFromTrackingPosition = 0;
        public float _trackingRotation;

        public const float DefaultSpeed = 100;
        public float Speed = DefaultSpeed;
        /// <summary>
        /// Half the screen size in sim units; SetView applies it last so the camera position lands
        /// at the screen centre.
        /// </summary>
        public Vector2 _translateCenter;

        private Matrix _view;	

        public Matrix CurrentTransform;			
        public Matrix transform;
        // for parallax effect
        public Matrix transform_horizon3;
        public Matrix transform_horizon2;
        public Matrix transform_horizon1;

        public Matrix transform_horizon3_view;
        public Matrix transform_horizon2_view;
        public Matrix transform_horizon1_view;

        public bool NoParallax;

        private Vector2 Size;

        private static readonly Random random = new Random();

        private bool shaking;
        private float shakeMagnitude;
        private float shakeDuration;
        private float shakeTimer;
        private Vector3 shakeOffset;


        /// <summary>
        /// After SetView these hold display-unit values, converted from the sim-unit ones used for
        /// _view.
        /// </summary>
        public Vector3 translateCenter;
        public Vector3 translateBody;

        public Camera2D(GraphicsDevice graphics, Vector2 Size)
        {
            _graphics = graphics;

            // Maps 0..width sim units left to right and height..0 bottom to top, so Y grows
            // downward as in screen coordinates.
            _projection = Matrix.CreateOrthographicOffCenter(
            0f,
            ConvertUnits.ToSimUnits(Size.X),
            ConvertUnits.ToSimUnits(Size.Y),
            0f,
            0f,
            1f);

            _view = Matrix.Identity;
            transform = Matrix.Identity;

            this.Size = Size;

            _translateCenter = new Vector2(ConvertUnits.ToSimUnits(Size.X / 2f), ConvertUnits.ToSimUnits(Size.Y / 2f));
            ResetCamera();
        }

        /// <summary>
        /// Restarts the timer, so a new shake replaces any shake already in progress.
        /// </summary>
        public void Shake(float magnitude, float duration)
        {
            shaking = true;
            shakeMagnitude = magnitude;
            shakeDuration = duration;
            shakeTimer = 0;

        }

        public Matrix SimView
        {
            get { return _view; }
        }

        public Matrix SimProjection
        {
            get { return _projection; }
        }

        public Vector2 Position
        {
            get { return ConvertUnits.ToDisplayUnits(_currentPosition); }
            // Stores only a sim-unit target; the camera reaches it over later Updates, and the
            // getter still reports the current position.
            set
            {
                _targetPosition = ConvertUnits.ToSimUnits(value);
                if (_minPosition != _maxPosition)
                {
                    Vector2.Clamp(ref _targetPosition, ref _minPosition, ref _maxPosition, out _targetPosition);
                }
            }
        }

        public Vector2 MinPosition
        {
            get { return ConvertUnits.ToDisplayUnits(_minPosition); }
            set { _minPosition = ConvertUnits.ToSimUnits(value); }
        }

        public Vector2 MaxPosition
        {
            get { return ConvertUnits.ToDisplayUnits(_maxPosition); }
            set { _maxPosition = ConvertUnits.ToSimUnits(value); }
        }

        public float Rotation
        {
            get { return _currentRotation; }
            set
            {
                // The remainder keeps the sign of value, e.g. 7 becomes about 0.717 and -7 about
                // -0.717, before the min/max clamp.
                _targetRotation = value % MathHelper.TwoPi;
                if (_minRotation != _maxRotation)
                {
                    _targetRotation = MathHelper.Clamp(_targetRotation, _minRotation, _maxRotation);
                }
            }
        }

        public float MinRotation
        {
            get { return _minRotation; }
            set { _minRotation = MathHelper.Clamp(value, -MathHelper.Pi, 0); }
        }

        public float MaxRotation
        {
            get { return _maxRotation; }
            set { _maxRotation = MathHelper.Clamp(value, 0f, MathHelper.Pi); }
        }

        public float Zoom
        {
            get { return _currentZoom; }
            set
            {
                // Sets the current zoom at once, clamped to 0.002..20; Update later eases it
                // toward TargetZoom if one is set.
                _currentZoom = value;

                _currentZoom = MathHelper.Clamp(_currentZoom, _minZoom, _maxZoom);
            }
        }

        public float TargetZoom
        {
            get { return _targetZoom; }
            set
            {
                _targetZoom = value;
                _targetZoom = MathHelper.Clamp(_targetZoom, _minZoom, _maxZoom);
            }
        }

        public Vector2 TrackingPosition
        {
            get { return _trackingPosition; }
            // Stored without unit conversion and compared with sim-unit positions in Update, so
            // callers pass sim units; setting it also switches on position tracking.
            set
            {
                _trackingPosition = value;

                _positionTracking = true;
            }
        }

        public bool EnablePositionTracking
        {
            get { return _positionTracking; }
            set
            {
                if (value)
                {
                    _positionTracking = true;
                }
                else
                {
                    _positionTracking = false;
                }
            }
        }

        public bool EnableRotationTracking
        {
            get { return _rotationTracking; }
            set
            {
                if (value)
                {
                    _rotationTracking = true;
                }
                else
                {
                    _rotationTracking = false;
                }
            }
        }

        public bool EnableTracking
        {
            set
            {
                EnablePositionTracking = value;
                EnableRotationTracking = value;
            }
        }

        /// <summary>
        /// Moves at once in sim units and sets the target equal to the result, so Update does not
        /// pull the camera back; tracking is switched off, and the matrices change only at the next
        /// SetView.
        /// </summary>
        public void MoveCamera(Vector2 amount)
        {
            _currentPosition += amount;

            if (_minPosition != _maxPosition)
            {
                Vector2.Clamp(ref _currentPosition, ref _minPosition, ref _maxPosition, out _currentPosition);
            }
            _targetPosition = _currentPosition;

            _positionTracking = false;
            _rotationTracking = false;
        }

        /// <summary>
        /// Same pattern as MoveCamera for rotation: the target follows the new value so the easing
        /// leaves it alone.
        /// </summary>
        public void RotateCamera(float amount)
        {
            _currentRotation += amount;

            if (_minRotation != _maxRotation)
            {
                _currentRotation = MathHelper.Clamp(_currentRotation, _minRotation, _maxRotation);
            }
            _targetRotation = _currentRotation;

            _positionTracking = false;
            _rotationTracking = false;
        }

        /// <summary>
        /// Equal zero limits disable position clamping, while rotation limits stay at ±π; the
        /// current zoom returns to 1 but _targetZoom is left as it was.
        /// </summary>
        public void ResetCamera()
        {
            _currentPosition = Vector2.Zero;
            _targetPosition = Vector2.Zero;
            _minPosition = Vector2.Zero;
            _maxPosition = Vector2.Zero;

            _currentRotation = 0;
            _targetRotation = 0;
            _minRotation = -MathHelper.Pi;
            _maxRotation = MathHelper.Pi;

            _positionTracking = false;
            _rotationTracking = false;

            _currentZoom = 1f;

            SetView();
        }

        /// <summary>
        /// Snaps position and rotation to their targets and rebuilds the view; zoom is not touched.
        /// </summary>
        public void Jump2Target()
        {
            _currentPosition = _targetPosition;
            _currentRotation = _targetRotation;

            SetView();
        }

        /// <summary>
        /// Builds the matrix as translate(−position) × rotation × zoom × translate(centre). In
        /// XNA's row-vector order, a world point is first shifted so the camera sits at the origin,
        /// then rotated, then scaled, then moved to the screen centre.
        /// </summary>
        public void SetView()
        {
            Matrix rotation = Matrix.CreateRotationZ(_currentRotation);
            Matrix zoom = Matrix.CreateScale(_currentZoom);

            translateCenter = new Vector3(_translateCenter, 0);
            translateBody = new Vector3(-_currentPosition, 0);


            // for collisions
            Matrix.CreateTranslation(ref translateBody, out _view);
            Matrix.Multiply(ref _view, ref rotation, out _view);
            Matrix.Multiply(ref _view, ref zoom, out _view);

            Matrix temp_trans = Matrix.CreateTranslation(translateCenter);
            Matrix.Multiply(ref _view, ref temp_trans, out _view);


            // for parallax background
            Vector3 stars_move;
            if (!NoParallax)
            {
                // Adding position×zoom×k to the translation row cancels part of the camera's
                // shift, so each layer scrolls at (1−k) of the normal rate. At zoom 1 and X
                // position 10, horizon3 gets −10+3 = −7 plus the centre, moving at 70%; horizon2
                // moves at 85% and horizon1 at 92.5%. The added offset is not rotated.
                stars_move = -translateBody * _currentZoom;

                transform_horizon1_view = _view;
                transform_horizon1_view.M41 += stars_move.X * 0.075f;
                transform_horizon1_view.M42 += stars_move.Y * 0.075f;

                transform_horizon2_view = _view;
                transform_horizon2_view.M41 += stars_move.X * 0.15f;
                transform_horizon2_view.M42 += stars_move.Y * 0.15f;

                transform_horizon3_view = _view;
                transform_horizon3_view.M41 += stars_move.X * 0.3f;
                transform_horizon3_view.M42 += stars_move.Y * 0.3f;
            }
            else
            {
                transform_horizon1_view = _view;
                transform_horizon2_view = _view;
                transform_horizon3_view = _view;
            }

            // Converted only after the sim-unit matrices are finished, so the same steps below
            // yield the display-unit transform.
            translateCenter = ConvertUnits.ToDisplayUnits(translateCenter);
            translateBody = ConvertUnits.ToDisplayUnits(translateBody);

            // for bg/fg rendering
            Matrix.CreateTranslation(ref translateBody, out transform);
            Matrix.Multiply(ref transform, ref rotation, out transform);
            Matrix.Multiply(ref transform, ref zoom, out transform);

            // temp_trans still holds the sim-unit centre; only its X and Y translation are
            // overwritten, and its Z is already zero.
            temp_trans.M41 = translateCenter.X;
            temp_trans.M42 = translateCenter.Y;
            Matrix.Multiply(ref transform, ref temp_trans, out transform);



            // for parallax background
            if (!NoParallax)
            {
                stars_move = -translateBody * _currentZoom;


                transform_horizon1 = transform;
                transform_horizon1.M41 += stars_move.X * 0.075f;
                transform_horizon1.M42 += stars_move.Y * 0.075f;

                transform_horizon2 = transform;
                transform_horizon2.M41 += stars_move.X * 0.15f;
                transform_horizon2.M42 += stars_move.Y * 0.15f;

                transform_horizon3 = transform;
                transform_horizon3.M41 += stars_move.X * 0.3f;
                transform_horizon3.M42 += stars_move.Y * 0.3f;
            }
            else
            {
                transform_horizon1 = transform;
                transform_horizon2 = transform;
                transform_horizon3 = transform;
            }
        }

        private float NextFloat()
        {
            // Uniform in [-1, 1).
            return (float)random.NextDouble() * 2 - 1;
        }

        public void Update(GameTime gameTime)
        {

            // _targetZoom is zero until TargetZoom is set, and ResetCamera does not set it, so
            // zoom stays put until then.
            if (_targetZoom != 0)
            {
                Zoom = MathHelper.SmoothStep(_currentZoom, _targetZoom, TargetZoomSpeed);
            }

            if (_positionTracking)
            {
                _targetPosition = _trackingPosition;

                if (_minPosition != _maxPosition)
                {
                    Vector2.Clamp(ref _targetPosition, ref _minPosition, ref _maxPosition, out _targetPosition);
                }
            }

            Vector2 dirVector = _targetPosition - _currentPosition;
            float distMagnitude = dirVector.Length();
            if (distMagnitude > 0)
            {
                dirVector /= distMagnitude;
            }
            float distMagnitudeConstant;

            if (distMagnitude < 30)
            {
                distMagnitudeConstant = (float)Math.Pow(distMagnitude / 30, 2);
            }
            else
            {
                distMagnitudeConstant = 1;
            }
            // camera smooth 'sliding' while going to the target position
            // it calculate in which direction the camera should go and how fast.
            // it will slow down if the distance between the old position and the target position is to short (smaller than 30)

            float rotationDistance = _targetRotation - _currentRotation;
            float rotationDistanceConstant;
            if (Math.Abs(rotationDistance) < 5)
            {
                rotationDistanceConstant = (float)Math.Pow(rotationDistance / 5, 2);
            }
            else
            {
                rotationDistanceConstant = 1;
            }
            // camera smoothly rotates if the rotation value is changed

            if (Math.Abs(rotationDistance) > 0)
            {
                // Reduces the rotation gap to its sign; with the 5-radian ramp, a gap of 1 gives
                // 80 × 0.04 = 3.2 radians per second at zoom 1.
                rotationDistance /= Math.Abs(rotationDistance);
            }

            // For example, at distance 15 the factor is (15/30)² = 0.25, so with Speed 100 and
            // zoom 1 the camera moves 25 sim units per second; dividing by Zoom makes it faster
            // when zoomed out.
            _currentPosition += dirVector * Speed * distMagnitudeConstant * (float)gameTime.ElapsedGameTime.TotalSeconds / Zoom;

            _currentRotation += 80 * rotationDistance * rotationDistanceConstant * (float)gameTime.ElapsedGameTime.TotalSeconds / Zoom;

            // Reads _trackingPosition even when tracking is off, so a leftover value still limits
            // Y.
            if( this.MaxFromTrackingPosition != 0 && this._trackingPosition.Y > this._currentPosition.Y + this.MaxFromTrackingPosition)
            {
                this._currentPosition.Y = this._trackingPosition.Y - this.MaxFromTrackingPosition;
            }

            // Magnitude fades as 1 − f² over the duration, e.g. magnitude 0.5 at the halfway point
            // gives 0.375. On the last frame the timer is clamped so f is 1 and the offset becomes
            // zero, which keeps the unconditional add below inert once shaking stops.
            if (shaking)
            {
                shakeTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (shakeTimer >= shakeDuration)
                {
                    shaking = false;
                    shakeTimer = shakeDuration;
                }
                float fraction = shakeTimer / shakeDuration;
                float thismagnitude = shakeMagnitude*(1f - fraction*fraction);
                shakeOffset = new Vector3(NextFloat(), NextFloat(), NextFloat()) * thismagnitude;
            }

            // The offset moves the position itself, not just the view, so each jolt lasts until
            // the easing pulls the camera back toward its target; the Z component is dropped.
            _currentPosition += new Vector2(shakeOffset.X, shakeOffset.Y);

            SetView();
        }

        /// <summary>
        /// Clamps a sim-unit point into the box around the camera whose half-extents are half the
        /// screen minus Offset, divided by zoom; at zoom 2 the box is half as wide. Rotation is not
        /// considered.
        /// </summary>
        public Vector2 MoveVectorIntoView(Vector2 Pos, Vector2 Offset)
        {
            var w = ConvertUnits.ToSimUnits(Size.X / 2 - Offset.X);

            if (Pos.X < _currentPosition.X - (1 / Zoom) * w)
            {
                Pos.X = _currentPosition.X - (1 / Zoom) * w;
            }
            else if (Pos.X > _currentPosition.X + (1 / Zoom) * w)
            {
                Pos.X = _currentPosition.X + (1 / Zoom) * w;
            }

            var h = ConvertUnits.ToSimUnits(Size.Y / 2 - Offset.Y);

            if (Pos.Y < _currentPosition.Y - (1 / Zoom) * h)
            {
                Pos.Y = _currentPosition.Y - (1 / Zoom) * h;
            }
            else if (Pos.Y > _currentPosition.Y + (1 / Zoom) * h)
            {
                Pos.Y = _currentPosition.Y + (1 / Zoom) * h;
            }
            return Pos;
        }

        /// <summary>
        /// Uses the sim-unit projection and _view, so the result is in sim units and reflects the
        /// view as of the last SetView.
        /// </summary>
        public Vector2 ConvertScreenToWorld(Vector2 location)
        {
            Vector3 worldPosition = new Vector3(location, 0);

            // Project our 3D vector by the view port, projection matrix,
            // the view matrix, and the world matrix
            worldPosition = _graphics.Viewport.Unproject(worldPosition, _projection, _view, Matrix.Identity);

            // Return a new Vector2 of our unprojected vector
            return new Vector2(worldPosition.X, worldPosition.Y);
        }

        /// <summary>
        /// Inverse of ConvertScreenToWorld: takes sim units and returns viewport pixels through the
        /// same matrices.
        /// </summary>
        public Vector2 ConvertWorldToScreen(Vector2 location)
        {
            Vector3 screenPosition = new Vector3(location, 0);
            screenPosition = _graphics.Viewport.Project(screenPosition, _projection, _view, Matrix.Identity);
            return new Vector2(screenPosition.X, screenPosition.Y);
        }

    }
}
