/*
 * Carries the subject of a battlefield event, which is a unit, a bullet or a skill effect, along
 * with an optional animation name or a mirrored flag. Any field a constructor does not set stays
 * null or false.
 */
namespace Scene.War.Core
{
	public class BFEventArgs
	{
		public Unit unit;
		public string ani;
		public Bullet bullet;
		public Skill.SkillEffect effect;
		public bool mirrored;
		public BFEventArgs(Unit unit)
		{
			this.unit = unit;
		}
		public BFEventArgs(Unit unit, string ani)
		{
			this.unit = unit;
			this.ani = ani;
		}
		public BFEventArgs(Bullet bullet)
		{
			this.bullet = bullet;
		}
		public BFEventArgs(Bullet bullet, string ani)
		{
			this.bullet = bullet;
			this.ani = ani;
		}
		public BFEventArgs(Skill.SkillEffect effect)
		{
			this.effect = effect;
		}
		public BFEventArgs(Skill.SkillEffect effect, bool mirrored)
		{
			this.effect = effect;
			this.mirrored = mirrored;
		}
	}
}
