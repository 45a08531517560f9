/*
 * Drives a ball on joints from player input. Each frame, holding Brake enables the spring and
 * disables the wheel; otherwise the wheel's suspension angle points from this object toward the
 * ball and the wheel is enabled instead. A second per-frame check lowers the ball's drag while
 * Move is held and raises it otherwise. Start finds both actions by name in the current action
 * map.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

using UniRx;
using UniRx.Triggers;
using System.Linq;


public class BrakeBall : MonoBehaviour
{
    #region Property
    [SerializeField]
    PlayerInput playerInput;

    InputAction _moveAction;
    InputAction _brakeAciton;

    /// <summary>
    /// ぼーるのリジットボディ
    /// </summary>
    [SerializeField]
    Rigidbody2D ballRig;

    [SerializeField]
    WheelJoint2D wheel; 
    [SerializeField]
    SpringJoint2D spring;
    #endregion

    #region Method

    void Start()
    {
        // アクションマップの中のアクションを取得
        var _actionMap = playerInput.currentActionMap;
        _brakeAciton = _actionMap["Brake"];
        _moveAction = _actionMap["Move"];


        this.UpdateAsObservable()
            .Subscribe(_ =>
            {
                if (_brakeAciton.IsPressed())
                {
                    // ブレーキスティックに切り替え.
                    spring.enabled = true;
                    wheel.enabled = false;

                    return;
                }

                float aim = GetAim(this.transform.position, ballRig.position);
                // JointSuspension2D is a struct, so the copy is edited and assigned back for the
                // new angle to take effect.
                var joint = wheel.suspension;
                joint.angle = aim;
                wheel.suspension = joint;

                spring.enabled = false;
                wheel.enabled = true;
            }).AddTo(this.gameObject);


        this.UpdateAsObservable()
           .Subscribe(_ =>
           {
               if (_moveAction.IsPressed())
               {
                   // Drag changes by num per second and stays within 0 to 3, so holding Move takes
                   // it from 3 to 0 in 1.5 s, and releasing brings it back in 3 s.
                   BallMoveBrake(-2);
               }
               else
               {
                   BallMoveBrake(1);
               }

           });


    }

    /// <summary>
    /// ブレーキに使うメソッド
    /// </summary>
    public void BallMoveBrake(float num = -2)
    {
        float ballDr = ballRig.drag;
        ballDr += num * Time.deltaTime;
        ballDr = Mathf.Clamp(ballDr, 0, 3);
        ballRig.drag = ballDr;
    }

    /// <summary>
    /// Returns the direction from from to to in degrees, between -180 and 180 with 0 along +x, so
    /// (0,0) to (0,1) gives 90.
    /// </summary>
    public float GetAim(Vector2 from, Vector2 to)
    {
        var dv = to.x - from.x;
        return Mathf.Atan2(to.y - from.y, dv) * Mathf.Rad2Deg;
    }
    #endregion
}
