/*
 * Floating number sprite that rises for one second after it is created. It draws its string one
 * character at a time, each character picking an animation of the shared number seed.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using Data.Classes;
namespace Scene.City
{
    public class NumSpr : Sprite2D
    {
        public string str = string.Empty;
        public int animFrame;
        public float preTime;
        public float startTime;

        public NumSpr(float x, float y, Dictionary<string, Sprite2D> spriteSeeds)
        {
            X = x;
            Y = y;
            CloneForm(spriteSeeds["s_num"]);
            animFrame = 0;
            preTime = Time.time;
            startTime = preTime;
        }
        public bool Logic()
        {
            if (Time.time - startTime < 1)
            {
                float dt = Time.time - preTime;
                preTime = Time.time;
                // Rises 80 units per second; the caller treats a true result, returned once a
                // second has passed, as finished.
                Y -= dt * 80;
                return false;
            }
            else
            {
                return true;
            }
        }
        public override void Render(Matrix4x4 m)
        {
            if (!string.IsNullOrEmpty(str))
            {
                float x = X, y = Y;
                // Centres the string on X: for "123" the start moves left by 16, so the digits are
                // drawn at X-16, X and X+16. X and Y are restored afterwards.
                X -= (str.Length - 1) / 2.0f * 16;
                for (int i = 0; i < str.Length; i++)
                {
                    ChangeAnim(str.Substring(i, 1));
                    base.Render(m);
                    X += 16;
                }
                X = x; Y = y;
            }
        }
    }
}
