-> M1_INTRO

=== M1_INTRO ===
# actors: MIKEY, , RED
MIKEY: You made it. Welcome to Heaven. # loc: M1_INTRO_001
RED: Don't get comfortable. Your trial starts now. # loc: M1_INTRO_002
MIKEY: Clear the demons and reach the goal. Faster is better. # loc: M1_INTRO_003
-> END
