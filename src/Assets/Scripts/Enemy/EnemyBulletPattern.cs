/*
 * Singleton that turns a spawn position and angle settings into enemy bullets through
 * BulletManager. The first CreateBullet spreads count bullets evenly over angle degrees, centred
 * on targetAngle. The pattern overload chooses that centre, aiming at the player or shot target,
 * at random, or with a loop offset, and then calls the first. GetAim converts a direction into
 * degrees.
 */
using KanKikuchi.AudioManager;
using UnityEngine;

public class EnemyBulletPuttern : SingletonMonoBehaviour<EnemyBulletPuttern>
{


    /// <summary>弾を生成する </summary>
    /// <param name="angle">何度にわける</param>
    /// <param name="targetAngle">角度</param>
    /// <param name="middleSize">大きさ変更</param>
    public void CreateBullet(Vector2 pos,int count = 1, float angle = 180,float targetAngle = 90,bool middleSize = false )
    {
        //生成数が１なら通常バレットを放つ
        if(count <= 1)
        {
            //画面に出現する角度　弾の開始位置
            
            if (middleSize)       { BulletManager.Instance.EnemyNormalMiddleBullet(pos,targetAngle); }
            else                  { BulletManager.Instance.EnemyNormalBullet(pos, targetAngle); }
            // A count of 1 or less, including zero or negative, fires a single bullet straight at
            // targetAngle.
            return;
        }

        //1つ辺りの角度※0にすると１つになるから引く
        float baseAngle = angle / (count - 1);

        //１周生成するならカウントの角度減らしても同じだから一個足りない仕様に
  
        for (int i = 0; i < count; i++)
        {
            //生成数/2 = 開始角度

            float generateAngle = ((i - (count - 1) / 2.0f) * baseAngle) + targetAngle;

            // Each bullet sits (i - (count-1)/2) steps from targetAngle. For example, count 3,
            // angle 180 and target 90 give a step of 90 and angles 0, 90 and 180.
            if(middleSize)
            {
                BulletManager.Instance.EnemyNormalMiddleBullet(pos, generateAngle);
            }else
            {
                BulletManager.Instance.EnemyNormalBullet(pos, generateAngle);
            }
        }
    }

    /// <summary>パターンを使った弾を生成 </summary>
    public void CreateBullet(Vector2 pos,EnemyData.Bullet bulletPatern,int count,float ShotAngle, int enemyCreateCount, int index,bool middleSize, float loopAngle = 0, float eulerAngle = 0)
    {
        //弾の種類で攻撃を分ける
        switch (bulletPatern)
        {
            case EnemyData.Bullet.straight:
                // Here eulerAngle sets the centre and ShotAngle sets the spread.
                CreateBullet(pos,count, ShotAngle,eulerAngle, middleSize);
                break;

            case EnemyData.Bullet.lockon:
                // The centre is aimed at the player's current position.
                float aimT = GetAim(pos, PlayerManager.Instance.playerPosition.Value);
                CreateBullet(pos, count, ShotAngle, aimT, middleSize);
                break;

            case EnemyData.Bullet.randam:
                // The integer overload of Random.Range excludes its maximum, so the speed is 2 to
                // 9 and each direction is a whole degree from 0 to 359.
                EnemyManager.Instance.enemyShotSpeed = UnityEngine.Random.Range(2, 10);
                for(int i = 0; i < count; i++)
                {
                    float eulerAngleA = Random.Range(0, 360);
                    CreateBullet(pos, 1, 360, eulerAngleA, middleSize);
                }
                break;

            case EnemyData.Bullet.loop:
                {
                    float eulerAngleA = GetAim(pos, PlayerManager.Instance.playerPosition.Value);
                    // With a count of 1, the 360 spread is ignored, so one bullet goes at the aim
                    // plus loopAngle.
                    CreateBullet(pos, 1, 360, eulerAngleA + loopAngle, middleSize);
                }
                break;

            case EnemyData.Bullet.doubleLoop:
                {
                    float eulerAngleA = GetAim(pos, PlayerManager.Instance.playerPosition.Value);
                    // Two bullets mirror each other around the aim, at +loopAngle and -loopAngle.
                    CreateBullet(pos, 1, 180, eulerAngleA +  loopAngle, middleSize);
                    CreateBullet(pos, 1, -180, eulerAngleA + -loopAngle, middleSize);
                }
                break;

            case EnemyData.Bullet.mix:
                // This pattern aims at shotTarget rather than at the player's position.
                var eulerAngleC = GetAim(pos, PlayerManager.Instance.shotTarget.Value);
                // Even indexes fire three middle-size bullets over 45 degrees, so an aim of 30
                // gives 7.5, 30 and 52.5.
                if (index % 2 == 0)
                {
                    count = 4;
                    float angleCount = 80;
                    if(count % 2 == 0)
                    {
                        count = 3;
                        angleCount = 45;
                    }
                    
                    CreateBullet(pos,count, angleCount , eulerAngleC, true);

                }else
                {
                    // Odd indexes use the given count, spread and size.
                    CreateBullet(pos, count, ShotAngle, eulerAngleC, middleSize);
                }
                break;
        }
    }

    /// <summary>
    /// Returns degrees between -180 and 180 with 0 along +x, so (0,0) to (-1,0) gives 180.
    /// </summary>
    public float GetAim(Vector2 from, Vector2 to)
    {
        var dv = to.x - from.x;
        return Mathf.Atan2(to.y - from.y, dv) * Mathf.Rad2Deg;
    }

}
