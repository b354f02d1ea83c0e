/*
 * Lets an object report whether it uses a sprite collection and force a build.
 */
using System;

namespace tk2dRuntime {
    public interface ISpriteCollectionForceBuild {
        Boolean UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection);
        void ForceBuild();
    }
}
