"""Stand-in for SQL Server: fills a SQLite file with a sample company database for server.py.

Usage: sample.py DATABASE

Creates the tables of schema.sql and fills them with a small manufacturing company: a bill of
materials three levels deep, the operations and calculations of each part, manufacture commands
from 2014 to 2017 and the stock movements they cause. A fixed seed makes every run the same.
"""
import datetime
import os
import random
import sqlite3
import sys

sqlite3.register_adapter(datetime.datetime, lambda d: d.strftime("%Y-%m-%d %H:%M:%S"))

# (number, name, goods group, unit cost); group 200 to 299 are manufactured parts
PRODUCTS = [("DIL-A1", "Frame assembly", 210, 21000.0), ("DIL-A2", "Gearbox assembly", 220, 9000.0),
            ("DIL-B1", "Side panel", 230, 2500.0), ("DIL-B2", "Gear shaft", 240, 1200.0),
            ("DIL-B3", "Housing", 250, 4000.0), ("DIL-C1", "Bolt set", 260, 150.0),
            ("DIL-C2", "Bearing seat", 270, 600.0)]
MATERIALS = [("MAT-S1", "Steel sheet"), ("MAT-S2", "Steel rod")]
# (upper, lower, amount of lower per piece of upper)
BOM = [("DIL-A1", "DIL-B1", 2), ("DIL-A1", "DIL-B3", 1), ("DIL-A2", "DIL-B2", 3), ("DIL-A2", "DIL-B3", 1),
       ("DIL-B1", "DIL-C1", 4), ("DIL-B2", "DIL-C2", 2), ("DIL-B3", "DIL-C1", 6), ("DIL-B3", "DIL-C2", 2),
       ("DIL-B1", "MAT-S1", 1.5), ("DIL-B3", "MAT-S1", 2.25), ("DIL-C1", "MAT-S2", 0.2), ("DIL-C2", "MAT-S2", 0.5)]


def fill(db):
    rnd = random.Random(7)
    with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "schema.sql")) as f:
        db.executescript(f.read())
    db.execute("INSERT INTO TabCzmeny VALUES (1, 1, '2013-01-01 00:00:00')")
    db.execute("INSERT INTO TabCPraco VALUES (1)")
    ids = {}
    for number, name, group, _ in PRODUCTS:
        ids[number] = len(ids) + 1
        db.execute("INSERT INTO TabKmenZbozi VALUES (?, ?, ?, ?, 1, 0)", (ids[number], number, name, group))
    for number, name in MATERIALS:
        ids[number] = len(ids) + 1
        db.execute("INSERT INTO TabKmenZbozi VALUES (?, ?, ?, 100, 0, 1)", (ids[number], number, name))
    for i, (upper, lower, amount) in enumerate(BOM, 1):
        db.execute("INSERT INTO TabKvazby VALUES (?, ?, ?, ?, 1, NULL, NULL, NULL)",
                   (i, ids[upper], ids[lower], amount))
    operation = 0
    for number, _, _, cost in PRODUCTS:
        for step in range(rnd.randint(1, 4)):
            operation += 1
            db.execute("INSERT INTO TabPostup VALUES (?, ?, ?, ?, 1, NULL, 1, NULL)",
                       (operation, ids[number], f"Operation {step + 1}", round(rnd.uniform(5, 60), 2)))
        for _ in range(2):
            db.execute("INSERT INTO TabZKalkulace (Dilec, Celkem) VALUES (?, ?)",
                       (ids[number], round(cost * rnd.uniform(0.9, 1.1), 2)))
        db.execute("INSERT INTO TabStavSkladu VALUES (?, ?)", (ids[number], ids[number]))

    command, move = 0, 0
    for year in range(2014, 2018):
        db.execute("INSERT INTO TabZakazka VALUES (?)", (year,))
        for number, _, _, _ in PRODUCTS:
            for _ in range(rnd.randint(1, 3)):
                command += 1
                start = datetime.datetime(year, rnd.randint(1, 10), rnd.randint(1, 28), 6)
                end = start + datetime.timedelta(days=rnd.randint(5, 50))
                pieces = rnd.choice([5, 10, 20, 40, 80])
                rejected = rnd.randint(0, 2)
                db.execute("INSERT INTO TabPrikaz VALUES (?, ?, NULL, ?, ?, NULL, ?, ?, ?, ?, ?, ?, ?, ?)",
                           (command, f"P{year}-{command:03}", ids[number], year, pieces - rejected, pieces,
                            pieces - rejected, rejected, start, end, start, end))
                # The produced pieces come into stock when the command ends and leave it later.
                for when, amount in [(end, pieces - rejected),
                                     (end + datetime.timedelta(days=rnd.randint(20, 400)), -(pieces - rejected))]:
                    move += 1
                    db.execute("INSERT INTO TabPohybyZbozi VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                               (move, ids[number], 0 if amount > 0 else 2, abs(amount), amount, when, when.year,
                                when.month, when.day, f"Z{year}"))
    # One command still running, with no end date.
    db.execute("INSERT INTO TabPrikaz VALUES (?, 'P2017-OPEN', 1, ?, 2017, NULL, 10, 10, 0, 0, ?, NULL, ?, NULL)",
               (command + 1, ids["DIL-B1"], datetime.datetime(2017, 11, 2, 6), datetime.datetime(2017, 11, 2, 6)))
    db.commit()


def main(argv):
    if len(argv) != 2:
        print("usage: sample.py DATABASE", file=sys.stderr)
        return 2
    if os.path.exists(argv[1]):
        os.remove(argv[1])
    db = sqlite3.connect(argv[1])
    fill(db)
    db.close()
    return 0


if __name__ == "__main__":
    sys.exit(main(sys.argv))
