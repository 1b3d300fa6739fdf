VAR demons_cleared = 0
VAR doubts = 0
-> M1_INTRO

=== M1_INTRO ===
# actors: MIKEY, , RED
MIKEY: You made it. Welcome to Heaven. # loc: M1_INTRO_001
RED: Don't get comfortable. Your trial starts now. # loc: M1_INTRO_002
MIKEY: Clear the demons and reach the goal. Faster is better. # loc: M1_INTRO_003
-> END

=== M1_DEBRIEF ===
# actors: MIKEY, , RED
~ demons_cleared = demons_cleared + 12
RED: You cleared {demons_cleared} demons. # loc: M1_DEBRIEF_001
# emotion: RED, HAPPY
MIKEY: Ready for the next one? # loc: M1_DEBRIEF_002
* [<loc_key=M1_DEBRIEF_CHOICE_YES>]
  RED: Good. Then go. # loc: M1_DEBRIEF_003
* [<loc_key=M1_DEBRIEF_CHOICE_NO>]
  ~ doubts = doubts + 1
  RED: Then rest, but not for long. # loc: M1_DEBRIEF_004
-
MIKEY: See you at the gate. # loc: M1_DEBRIEF_005
-> END

=== RED_GIFT ===
# actors: , , RED
RED: For me? # loc: RED_GIFT_001
# gift: RED
RED: Thank you. # loc: RED_GIFT_002
-> END

=== RED_KEY ===
# actors: MIKEY, , RED
# minicg: CG_HEAVEN_GATE
MIKEY: That is the gate to your next trial. # loc: RED_KEY_001
# minicg: off
# item: GATE_KEY
RED: Take this key. # loc: RED_KEY_002
# item: off
# cutin: RED, HAPPY
RED: Don't lose it. # loc: RED_KEY_003
# cutin: off
# fullscreen: CG_HEAVEN_FULL
# effect: FX_PETALS
MIKEY: Go. # loc: RED_KEY_004
# fullscreen: off
# effect: off
RED: I'll be waiting. # loc: RED_KEY_005
-> END

=== mission12_normal_end_epilogue ===
# actors: MIKEY, , RED
MIKEY: It is over. Rest now. # loc: EPILOGUE_001
-> END

=== M2_END ===
# actors: MIKEY, , RED
MIKEY: The port is clear. That was the last trial. # loc: M2_END_001
-> END

=== HUB_RED ===
# actors: , , RED
# gift: RED
RED: Every job waits in the archive. # loc: HUB_RED_001
-> END

=== HUB_GREEN ===
# actors: , , GREEN
# gift: GREEN
GREEN: Keep what you find for me. # loc: HUB_GREEN_001
-> END

=== memory_1 ===
# actors: , , RED
RED: I remember the first day I came here. # loc: MEMORY_1_001
-> END

=== SIDEQUEST_RED_1_END ===
# actors: , , RED
RED: The job is done. You have my thanks. # loc: SIDEQUEST_RED_1_END_001
-> END

=== GREEN_MEMORY ===
# actors: , , GREEN
GREEN: I remember the garden before the fire. # loc: GREEN_MEMORY_001
-> END

=== GREEN_MEMORY_2 ===
# actors: , , GREEN
GREEN: I remember the seeds we saved from it. # loc: GREEN_MEMORY_2_001
-> END
