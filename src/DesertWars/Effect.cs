namespace DesertWars
{
    // An effect on a car, as the HUD shows it: a main one is the car's skill in the status bar, the others are icons. progress
    // fills the bar or icon; isCooldown marks one still charging, isUsed one in use, isDone one that has run its course.
    public class Effect
    {
        public readonly EffectType type;
        public bool isMain;
        public bool isUsed;
        public bool isCooldown;
        public bool isDone;
        public float progress;

        public Effect(EffectType type)
        {
            this.type = type;
        }
    }
}
